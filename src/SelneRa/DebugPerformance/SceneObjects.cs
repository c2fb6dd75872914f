/*
 * Provides the base debug panel that lists scene objects as toggle rows. Start hides the template.
 * A refresh gathers four fixed objects by path, plus cameras that aren't art, atlas or GuiPanel
 * cameras, and creates a SceneObject row for each. Show loads a panel prefab chosen by tag, and
 * Hide destroys the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;
using UnityEngine.UI;

namespace SelneRa.DebugPerformance
{
    public class SceneObjects : BaseBehaviour
    {
        public UnityEngine.GameObject _Template;
        public LayoutGroup _Grid;
        public GameObject _ScrollGroup;
        public Image _VisibilityBtn;

        void Start()
        {
            _Template.SetActive(false);
        }

        static int SortByName(GameObject go1, GameObject go2)
        {
            return go1.name.CompareTo(go2.name);
        }

        public virtual void OnClickRefresh()
        {
            List<GameObject> validObjects = new List<GameObject>();
            validObjects = new List<GameObject>();
            // GameObject.Find returns only active objects. Missing ones come back null and are
            // skipped when rows are built.
            validObjects.Add(GetGameObject("[CONTENT]/Dynamic"));
            validObjects.Add(GetGameObject("[CONTENT]/PlayerWorld"));
            validObjects.Add(GetGameObject("Street"));
            validObjects.Add(GetGameObject("[CONTENT]/Goalie"));

            // FindObjectsOfTypeAll also returns inactive cameras and cameras on loaded assets that
            // aren't in the scene.
            Camera[] cameras = Resources.FindObjectsOfTypeAll(typeof(Camera)) as Camera[];
            foreach (Camera cam in cameras)
            {
                // Skips cameras whose names contain "Art_" or "UIAtlasAdditive", and any camera
                // with a GuiPanel.
                if (cam.name.Contains("Art_") || cam.name.Contains("UIAtlasAdditive"))
                {
                    continue;
                }

                if (cam.GetComponent<GuiPanel>() != null)
                {
                    continue;
                }

                validObjects.Add(cam.gameObject);
            }

            _Grid.transform.DestroyChildren();

            for (int i = 0; i < validObjects.Count; i++)
            {
                if (validObjects[i] == null)
                {
                    continue;
                }

                SceneObject go = Utilities.Instantiate<SceneObject>(_Template, validObjects[i].name, null);
                go.gameObject.SetActive(true);
                go.transform.SetParent(_Grid.transform, false);
                go.Init(validObjects[i]);
            }
            Input.ResetInputAxes();
        }

        public void OnClickVisibility()
        {
            // Shows or hides the list and colours the button white when visible or red when
            // hidden.
            _ScrollGroup.SetActive(!_ScrollGroup.activeSelf);

            _VisibilityBtn.color = _ScrollGroup.activeSelf ? Color.white : Color.red;
            Input.ResetInputAxes();
        }

        /// <summary>
        /// Logs the path it couldn't find and returns null, so callers must allow for null.
        /// </summary>
        protected GameObject GetGameObject(string goName)
        {
            var go = GameObject.Find(goName);
            if (go == null)
            {
                Debug.LogError("Could not find : " + goName);
            }
            return go;
        }

        /// <summary>
        /// The tag is matched without regard to case, so "R" loads "PfUiSceneObjects-Renderers".
        /// Any tag other than r, c or s loads the plain "PfUiSceneObjects" prefab.
        /// </summary>
        public static void Show(string tag)
        {
            tag = tag.ToLower();
            string prefabName = "PfUiSceneObjects";

            if (tag == "r")
            {
                prefabName += "-Renderers";
            }
            else if (tag == "c")
            {
                prefabName += "-Cameras";
            }
            else if (tag == "s")
            {
                prefabName += "-Scripts";
            }

            Debug.Log("Showing SceneObjects : " + prefabName);

            Utilities.Instantiate<SceneObjects>(ResourceManager.LoadFromResources<GameObject>(prefabName), prefabName, null);
        }

        public void Hide()
        {
            Debug.Log("Hiding : " + name);
            // Destroys the whole panel object; a new one must come from Show.
            GameObject.Destroy(this.gameObject);
            Input.ResetInputAxes();
        }

    }

}
