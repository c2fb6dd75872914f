using System.Collections.Generic;
using SelneRa;
using UnityEngine;

/// <summary>
/// This component calls <see cref="DalvarenFiniteState"/>s' virtual
/// methods <see cref="DalvarenFiniteState.Process()"/>,
/// <see cref="DalvarenFiniteState.FixedProcess()"/> 
/// and <see cref="DalvarenFiniteState.LateProcess()"/> during the game's
/// native <see cref="MonoBehaviour.Update()"/>,
/// <see cref="MonoBehaviour.FixedUpdate()"/> and
/// <see cref="MonoBehaviour.LateUpdate()"/> methods. This class extends
/// the <see cref="MonoBehaviour"/> component so you can adjust the update
/// order of this subsystem.
/// </summary>
[AddComponentMenu("Dalvaren!/Finite State Machine")]
[System.Serializable]
public sealed class DalvarenFSM : MonoBehaviour {
   private const int MAX_STATES = 30;

   /// <summary>
   /// The index of the default state.
   /// </summary>
   [HideInInspector][SerializeField]
   private int _defaultState = 0;

   /// <summary>
   /// A reference to the current finite state.
   /// </summary>
   private DalvarenFiniteState _currState;

   /// <summary>
   /// The history of states entered. Use this for pushing and popping
   /// state changes.
   /// </summary>
   public Stack<DalvarenFiniteState> history =
      new Stack<DalvarenFiniteState>();

   /// <summary>
   /// All record of states in this FSM controller.
   /// </summary>
   [HideInInspector][SerializeField]
   private List<DalvarenFiniteState> _states =
      new List<DalvarenFiniteState>(256);
   /// <summary>
   /// Parallel to _states: key i names state i, and a key lookup uses the first matching index.
   /// </summary>
   [HideInInspector][SerializeField]
   private List<string> _stateKeys =
      new List<string>(256);

   /// <summary>
   /// Initially initialize the default finite state. This also calls all
   /// child <see cref="DalvarenFiniteState"/>s' virtual method
   /// <see cref="DalvarenFiniteState.Init()"/> after the default state as
   /// run.
   /// </summary>
   public bool autoInit = true;

   #region Static

   /// <summary>
   /// A static instance of this FSM component.
   /// </summary>
   private static DalvarenFSM mInstance = null;
   /// <summary>
   /// Gets the static singleton instance of the game's FSM controller.
   /// </summary>
   /// <value>
   /// The singleton FSM controller instance.
   /// </value>
   public static DalvarenFSM pInstance {
      get { return mInstance; }
   }
   public event System.Action OnStateChange;

   private static event System.Action<DalvarenFSM> OnCreated;
   public static void AddOnCreateListener(System.Action<DalvarenFSM> callback) {
      if (callback != null) {
         // Before the first Awake the callback is queued for it; afterwards it runs at once with
         // the existing instance.
         if (mInstance == null) {
            OnCreated += callback;
         } else {
            callback(mInstance);
         }
      }
   }
   public static void RemoveOnCreateListener(System.Action<DalvarenFSM> callback) {
      OnCreated -= callback;
   }

   #endregion

   // Use this for initialization
   private void Awake() {
      // The last DalvarenFSM to wake becomes the instance.
      mInstance = this;

      // The default state becomes current without being pushed onto history, so the first
      // ChangeState goes through the transition check.
      _currState = defaultState;

      if (OnCreated != null)
         OnCreated(this);
   }

   // Use this for initialization
   private void Start() {
      // With no states the default state's Init is never called, and with autoInit false it is
      // left to the caller.
      if (_states.Count == 0) {
         CGDebug.LogWarning("No states!");
         return;
      }

      if (autoInit)
         _currState.Init();
   }

   #region Delegates

   private void _InitHandler() { }
   private void _DeInitHandler() { }

   #endregion

   #region Behavioural


   /// <summary>
   /// Gets the default state if it exists, or `null` otherwise.
   /// </summary>
   /// <value>The default state if it exists, or `null` otherwise.</value>
   public DalvarenFiniteState defaultState {
      get {
         DalvarenFiniteState def = null;

         // Any exception, such as an index out of range, is swallowed and yields null.
         try {
            def = this._states[this._defaultState];
         } catch (System.Exception) {}

         return def;
      }
   }

   /// <summary>
   /// Changes to a new state if this state is registered with the controller
   /// and if no other states are currently running. The state is added to the
   /// stack so it can be popped when the new state finishes.
   /// </summary>
   /// <param name="stateName">State name.</param>
   public void ChangeState(string stateName) {
      if (_currState != null) {
         DalvarenFiniteState nextState = this[stateName];

         if (_currState.CanTransitionToState(nextState)) {
            _currState.DeInit();
            _currState = this[stateName];
            history.Push(_currState);
            // Listeners run before the new state's Init, while on the first-state path below Init
            // runs first.
            if (OnStateChange != null)
               OnStateChange();
            _currState.Init();
         } else {
            CGDebug.LogWarning("State \"" + _currState.name + "\" cannot transition to state \"" +
               nextState.name + "\". You should check your logic.");
         }
      } else {
         // started the application. this is the first state to be initialized.
         _currState = this[stateName];
         _currState.Init();
         history.Push(_currState);
         if (OnStateChange != null)
            OnStateChange();
      }
   }

   /// <summary>
   /// Sets the default state.
   /// </summary>
   /// <param name="indexOf">The index of the default state.</param>
   public void MakeDefault(int indexOf) {
      _defaultState = indexOf;
   }

   public DalvarenFiniteState pPreviousState {
      get {
         // Stack.ToArray lists the top first, so index 0 is the current state and index 1 the one
         // before it. After pushing A, B, C this returns B.
         if (history.Count >= 2) {
            DalvarenFiniteState[] stateHistory = history.ToArray();
            if (stateHistory[1] != null) {
               return stateHistory[1];
            }
         }

         return null;
      }
   }

   /// <summary>
   /// Gets the current finite state, which is running if this component is
   /// active and enabled.
   /// </summary>
   /// <value>The current state, or `null` if there is not one running.</value>
   public DalvarenFiniteState current {
      get { return _currState; }
   }

   /// <summary>
   /// Pops the current and the previous entry, then ChangeState pushes the previous one back. With
   /// history A, B, C (C on top) this leaves A, B and runs B. It needs at least two entries, since
   /// Pop on an empty stack throws.
   /// </summary>
   public void GoToPreviousState() {
      history.Pop();
      DalvarenFiniteState prevState = history.Pop();
      ChangeState(prevState.name);
   }

   /// <summary>
   /// Gets the <see cref="DalvarenFiniteState"/>'s held by this class at index.
   /// </summary>
   /// <value>The <see cref="DalvarenFiniteState" />.</value>
   /// <param name="index">Index.</param>
   public DalvarenFiniteState this[int index] {
      get {
         DalvarenFiniteState cur = null;

         try {
            cur = this._states[index];
         } catch (System.Exception) {}

         return cur;
      }
   }

   public DalvarenFiniteState this[string key] {
      get {
         // An unknown key returns null, and the warning is logged only in play mode.
         if (!_stateKeys.Contains(key)) {
            if (Application.isPlaying) {
               CGDebug.LogWarning("No state with the name of \"" + key + "\" exists!");
            }
            return null;
         }

         int index = this._stateKeys.IndexOf(key);
         return this._states[index];
      }
   }

   /// <summary>
   /// Gets the number of states held by the component.
   /// </summary>
   /// <value>The length.</value>
   public int Length {
      get { return this._states.Count; }
   }

   #endregion
}
