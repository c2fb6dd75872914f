/*
 * Switches a list of game objects, plus its own object when _IncludeSelf is set, on or off
 * whenever QualityManager reports a new quality level. The objects stay active only when the new
 * level compares at or above _MinRequiredQuality. The listener is added in Awake and removed in
 * OnDestroy, so a destroyed component receives no further callbacks.
 */
using UnityEngine;

namespace SelneRa
{
public class QualityController : MonoBehaviour 
{
	public System.Collections.Generic.List<GameObject> _Objects;
	public bool _IncludeSelf = true;
    [Tooltip ( "if the quality goes below this value, the object will be disabled" )]
	public QualityManager.QualityType _MinRequiredQuality = QualityManager.QualityType.Good;

	void Awake () 
	{
		if ( _IncludeSelf )
			_Objects.Add ( gameObject );

        QualityManager.AddListener ( OnQualityChange );
	}

	void OnQualityChange ( QualityManager.QualityType newQuality )
	{
		if ( _Objects != null )
		{
            bool status = newQuality >= _MinRequiredQuality;
			for ( int lIter = 0; lIter < _Objects.Count; lIter++ )
			{
				if ( _Objects [ lIter ] != null )
				{
					CGDebug.Log ( "Setting : " +_Objects [ lIter ].GetObjectPath() + ( status ? " Active" : " InActive" ), CGDebug.Mask.Optimization, CGDebug.Priority.Low);
					_Objects [ lIter ].SetActive ( status );
				}
			}
		}
	}

	void OnDestroy()
	{
		QualityManager.RemoveListener ( OnQualityChange );
	}
}
}
