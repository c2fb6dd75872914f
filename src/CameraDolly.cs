/*
 * Keeps a list of named camera poses and moves camTransform between them with coroutines. TruckIn
 * eases the camera from its current pose to a named node, and TruckOut eases it from that node
 * back to the default node. nodes and nodeNames are parallel lists that Add and RemoveAt keep in
 * step, so a name's index in one list is its node's index in the other. _node holds the node the
 * camera was last trucked into: TruckOut needs it to be set, and the out routine clears it when it
 * finishes. Timing and easing come from that node unless it asks for the global values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SelneRa;

public class CameraDolly : MonoBehaviour {

    public float 					globalInTime;
    public float 					globalOutTime;
    public AnimationCurve 			globalInCurve;
    public AnimationCurve 			globalOutCurve;

    public Transform 				camTransform;

    [SerializeField]
    private List<CameraNode> 		nodes = new List<CameraNode>();

    [SerializeField]
    private List<string> 			nodeNames = new List<string>(); 

    [SerializeField]
    private int 					_defaultNode = -1;

    private CameraNode 				_node;
	private bool 					_animating = false;
	private string 					_currentNodeName = string.Empty;

	public event Action<string> TruckInComplete;
	public event Action<string> TruckOutComplete;	

	public bool isAnimating
	{
		get { return _animating; }
	}

	public bool hasNode {
		get { return  !(_node == null); }
	}

	public bool isTrucking
	{
		get { return isAnimating; }
	}

	public string currentNodeName
	{
		get { return _currentNodeName; }
	}

    public int Length 
    {
        get { return nodes.Count; } 
    }

    public CameraNode this[string n]
    {
        // An unknown name gives IndexOf -1, and the list indexer throws on that.
        get { return nodes[nodeNames.IndexOf(n)]; }
    }

    public CameraNode this[int i]
    {
        get { return nodes[i]; }
    }

    public CameraNode defaultNode 
    {
        get 
        {
            // Falls back to the first node; if the list is empty, the read below throws.
            if(_defaultNode == -1)
            {
                _defaultNode = 0;
            }

            return nodes[_defaultNode];
        }
    }

    public float inTime
    {
        get {
            if(_node.useGlobalCurves)
            {
                return globalInTime;
            }
            else
                return _node.inTime;
        }
    }

    public float outTime
    {
        get {
            if(_node.useGlobalCurves)
            {
                return globalOutTime;
            }
            else
                return _node.outTime;
        }
    }

    public AnimationCurve inCurve
    {
        get {

            if(_node == null)
                return new AnimationCurve();

            // A node with no curve of its own uses the global curve, even when useGlobalCurves is
            // off.
            if(_node.useGlobalCurves || _node.inCurve == null)
            {
                return globalInCurve;
            }
            else
                return _node.inCurve;
        }
    }

    public AnimationCurve outCurve
    {
        get {
            if(_node == null)
                return new AnimationCurve();
            
            if(_node.useGlobalCurves || _node.outCurve == null)
            {
                return globalOutCurve;
            }
            else
                return _node.outCurve;
        }
    }

    void Awake()
    {
        // Puts the camera at the default node at startup, so camTransform must be assigned and at
        // least one node must exist.
        Reset();
    }

	public void DeInit()
	{
		DeInit(false);
	}

	public void DeInit(bool reset)
	{
		// Stopping here keeps a truck that is still running from finishing later and then firing
		// completion events or clearing _node.
		StopAllCoroutines();

		if(reset)
			Reset();

		_node = null;
		_animating = false;
	}

    public void TruckIn(string id, Action OnComplete = null)
    {
        // Stops any running truck first, so that two routines never drive the camera at the same
        // time.
        StopAllCoroutines();
        int index = IndexOf(id);
        _node = index >= 0 ? this[index] : null;
		if(_node != null)
		{
	        _currentNodeName = id;
	        StartCoroutine(TruckInRoutine(OnComplete));
		}
		else
		{
			SelneRa.CGDebug.LogWarning("Dolly node is null.");
		}
    }

    IEnumerator TruckInRoutine(Action OnComplete)
    {
        _animating = true;
        // Uses real time, so the move keeps the same speed whatever Time.timeScale is, even while
        // the game is paused.
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + inTime;
        float length = endTime - startTime;

        Vector3 sP = camTransform.position;
        Vector3 eP = _node.position;

        Quaternion sR = camTransform.rotation;
        Quaternion eR = _node.rotation;

        while(true)
        {
            float interval = Time.realtimeSinceStartup - startTime;
            if(interval >= length)
                break;

            // For example, with length 2 and 0.5 s elapsed, p is 0.25, and the curve maps that to
            // the lerp factor t.
            float p = interval / length;
            float t = inCurve.Evaluate(p);
            camTransform.position = Vector3.Lerp(sP, eP, t);
            camTransform.rotation = Quaternion.Lerp(sR, eR, t);
            // Waits one frame before the next step.
            yield return 0;
        }
        // Snaps to the exact end pose, because the last frame's t usually falls short of 1; with a
        // time of 0 the loop exits at once and the camera just jumps here.
        camTransform.position = eP;
        camTransform.rotation = eR;

        _animating = false;

		// Listeners of the event are told before the per-call callback runs.
		if(TruckInComplete != null)
			TruckInComplete(_node.name);

        	if(OnComplete != null)
            		OnComplete();
    }

    public void TruckOut(Action OnComplete = null)
    {
		if(_node != null)
		{
	        // This is set when the move starts, so currentNodeName already names the default node
	        // while the camera is still moving out.
	        _currentNodeName = defaultNode.name;
	        StartCoroutine(TruckOutRoutine(OnComplete));
		}
		else
		{
			SelneRa.CGDebug.LogWarning("Dolly node is null.");
		}
    }

    IEnumerator TruckOutRoutine(Action OnComplete)
    {
        _animating = true;
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + outTime;
        float length = endTime - startTime;

        // Starts from _node's stored pose rather than from where the camera currently is.
        Vector3 sP = _node.position;
        Vector3 eP = defaultNode.position;

        Quaternion sR = _node.rotation;
        Quaternion eR = defaultNode.rotation;

        while(true)
        {
            float interval = Time.realtimeSinceStartup - startTime;
            if(interval >= length)
                break;

            float p = interval / length;
            float t = outCurve.Evaluate(p);
            camTransform.position = Vector3.Lerp(sP, eP, t);
            camTransform.rotation = Quaternion.Lerp(sR, eR, t);
            yield return 0;
        }
        camTransform.position = eP;
        camTransform.rotation = eR;

        _animating = false;

		if(TruckOutComplete != null)
			TruckOutComplete(_node.name);

        if(OnComplete != null)
            OnComplete();

        // Clearing _node makes hasNode false, so a further TruckOut only logs a warning.
        _node = null;
    }

	public void SetDefault(CameraNode node)
	{
		// A node that is not in the list gives -1, which defaultNode later reads as 0.
		_defaultNode = IndexOf(node);
	}

	public void SetDefault(int node)
	{
		_defaultNode = node;
	}

    public bool ContainsKey(string key)
    {
        return nodeNames.Contains(key);
    }

    public bool HasNode()
    {
        return !(_node == null);
    }

    public void Add(string n)
    {
        nodes.Add(new CameraNode(n));
        nodeNames.Add(n);

        // When the list has only one node, that node becomes the default.
        if(Length == 1 || defaultNode == null)
            SetDefault(nodes[0]);
    }

    public void RemoveAt(int i)
    {
        nodes.RemoveAt(i);
        nodeNames.RemoveAt(i);

        // Keeps the default pointing at the same node after the indexes shift; for example, with
        // default 3, removing index 1 gives default 2. Removing the default itself sets -1, so the
        // next read picks node 0.
        if(i < _defaultNode)
            _defaultNode--;
        else if(i == _defaultNode)
            _defaultNode = -1;
    }

    public int IndexOf(CameraNode node)
    {
        if(nodes.Contains(node))
            return nodes.IndexOf(node);
        
        return -1;
    }

    public int IndexOf(string n)
    {
        if(nodeNames.Contains(n))
            return nodeNames.IndexOf(n);

        return -1;
    }

    /// <summary>
    /// Unity also calls a method named Reset when the component is added or reset in the editor.
    /// </summary>
    void Reset()
    {
        camTransform.position = defaultNode.position;
        camTransform.rotation = defaultNode.rotation;
    }
}
