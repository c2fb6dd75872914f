/*
 * Drives one renderer row in the debug list. The label shows the renderer's name and material
 * count. Three buttons toggle the GameObject, receiving shadows and casting shadows, and each
 * button is coloured white when its setting is on or red when it is off.
 */
using UnityEngine;
using SelneRa;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace SelneRa.DebugPerformance
{
	public class SceneRenderer : MonoBehaviour 
    {
		public Text _Name;

        [HideInInspector]
        public Renderer _Renderer;
		
		public Image _ReceiveShadowsBtn;
		public Image _CastShadowsBtn;
		public Image _GameObjectBtn;


		public void Init(Renderer inObj)
		{
			_Renderer = inObj;
			// A renderer named Tree with three shared materials shows "Tree 3 mats".
			_Name.text = _Renderer.name + " " + _Renderer.sharedMaterials.Length + " mats";
			OnPropertyUpdated();
		}

		public void OnPropertyUpdated()
		{
			if(_Renderer == null)
			{
				return;
			}

			_GameObjectBtn.color = _Renderer.gameObject.activeSelf	? Color.white : Color.red;
			_ReceiveShadowsBtn.color = _Renderer.receiveShadows	? Color.white : Color.red;
			// Only ShadowCastingMode.On counts as casting, so TwoSided or ShadowsOnly shows red.
			_CastShadowsBtn.color = _Renderer.shadowCastingMode	== ShadowCastingMode.On ? Color.white : Color.red;
		}

		public void OnChangeState()
		{
			Input.ResetInputAxes();
			_Renderer.gameObject.SetActive(!_Renderer.gameObject.activeSelf);
			OnPropertyUpdated();
		}

		public void OnChangeReceiveShadows()
		{
			_Renderer.receiveShadows = !_Renderer.receiveShadows;
			OnPropertyUpdated();
		}

		public void OnChangeCastShadows()
		{
			// On becomes Off, and any other mode becomes On. TwoSided, for example, turns into On.
			_Renderer.shadowCastingMode	= (_Renderer.shadowCastingMode == ShadowCastingMode.On ? ShadowCastingMode.Off : ShadowCastingMode.On);
			OnPropertyUpdated();
		}
	}
}
