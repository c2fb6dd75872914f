/*
 * Drives one row of the camera debug list. Init binds the row to a Camera and shows the camera's
 * name. OnChangeState toggles the camera's GameObject and recolours the button white when active
 * or red when inactive. The shadow handlers only refresh that colour.
 */
using UnityEngine;
using SelneRa;
using UnityEngine.UI;

namespace SelneRa.DebugPerformance
{
    public class SceneCamera : MonoBehaviour
    {
        public Text _Name;

        [HideInInspector]
        public Camera _Camera;

        public Image _ReceiveShadowsBtn;
        public Image _CastShadowsBtn;
        public Image _GameObjectBtn;


        public void Init(Camera inObj)
        {
            _Camera = inObj;
            _Name.text = _Camera.name;
            OnPropertyUpdated();
        }

        public void OnPropertyUpdated()
        {
            if (_Camera == null)
            {
                return;
            }

            // Logs this row's hierarchy path on every refresh.
            Debug.Log(this.GetObjectPath());
            _GameObjectBtn.color = _Camera.gameObject.activeSelf ? Color.white : Color.red;
        }

        public void OnChangeState()
        {
            // ResetInputAxes zeroes all input axes for a frame, so the button press isn't also
            // read as game input.
            Input.ResetInputAxes();
            _Camera.gameObject.SetActive(!_Camera.gameObject.activeSelf);
            OnPropertyUpdated();
        }

        public void OnChangeReceiveShadows()
        {
            OnPropertyUpdated();
        }

        public void OnChangeCastShadows()
        {
            OnPropertyUpdated();
        }
    }
}
