/*
 * Loads a material from Resources for each configured group and assigns it to every renderer in
 * that group at Start. ExecuteInEditMode makes it run in the editor as well as in play mode.
 */
using UnityEngine;
using SelneRa;

[ExecuteInEditMode]
public class ChangeMaterial : MonoBehaviour
{
    public Group[] _Groups;

    void Start()
    {
        if(_Groups != null)
        {
            for(int i = 0; i < _Groups.Length; i++)
            {
                string materialName = _Groups[i]._MaterialName;
                // Only the part after the first slash is kept, so "Pitch/Grass" loads "Grass" and
                // "a/b/c" loads "b".
                if(materialName.Contains("/"))
                {
                    materialName = materialName.Split('/')[1];
                }
                Material material = ResourceManager.LoadFromResources<Material>(materialName);
                // If the material cannot be found, the group's renderers keep their current
                // material.
                if(material != null)
                {
                    for(int j = 0; j < _Groups[i]._Objects.Length; j++)
                    {
                        // In play mode .material gives each renderer its own instance. In the
                        // editor sharedMaterial is used, because reading .material there would
                        // create instances in the scene.
                        if(Application.isPlaying)
                        {
                            _Groups[i]._Objects[j].material = material;
                        }
                        else
                        {
                            _Groups[i]._Objects[j].sharedMaterial = material;
                        }
                    }
                }
            }
        }
    }

    [System.Serializable]
    public class Group
    {
        public string _MaterialName;
        public Renderer[] _Objects;
    }
}
