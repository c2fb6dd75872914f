// Stand-in for the Unity engine (placeholder until the engine files land).
namespace UnityEngine { }
