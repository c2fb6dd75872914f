/*
 * Specialises the scene-object panel for cameras. A refresh collects every Camera under the active
 * scene's root objects, including inactive ones, sorts them by name, and rebuilds the grid with
 * one SceneCamera row each. The "all" handlers act on the rows that refresh created, so
 * OnClickRefresh must run first to create mCameraObjects.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;
using UnityEngine.SceneManagement;

namespace SelneRa.DebugPerformance
{
    public class SceneCameras : SceneObjects
    {
        public bool _Active;
        public bool _ReceiveSahdows;
        List<SceneCamera> mCameraObjects;
        List<Camera> mAllCameras = new List<Camera>();

        void Awake()
        {
        }

        void OnValueChange(bool value)
        {
            Input.ResetInputAxes();
        }

        public override void OnClickRefresh()
        {
            mAllCameras.Clear();
            var rootObjects = SceneManager.GetActiveScene().GetRootGameObjects();

            for (int i = 0; i < rootObjects.Length; i++)
            {
                // Passing true includes cameras on inactive objects, so hidden cameras get rows
                // too.
                mAllCameras.AddRange(rootObjects[i].GetComponentsInChildren<Camera>(true));
            }

            // Sorts by name, so "CamB" follows "CamA".
            mAllCameras.Sort((r1, r2) => r1.name.CompareTo(r2.name));

            _Grid.transform.DestroyChildren();
            mCameraObjects = new List<SceneCamera>();

            for (int i = 0; i < mAllCameras.Count; i++)
            {
                // Each row is a copy of the template named after its camera. SetParent with false
                // keeps the template's local layout values under the grid.
                SceneCamera go = Utilities.Instantiate<SceneCamera>(_Template.gameObject, mAllCameras[i].name, null);

                mCameraObjects.Add(go);
                go.gameObject.SetActive(true);
                go.transform.SetParent(_Grid.transform, false);
                go.Init(mAllCameras[i]);
            }

            Input.ResetInputAxes();
        }

        public void OnChangeStateAll()
        {
            // Sets every camera to the same new state instead of toggling each one. If _Active was
            // false, all cameras become active, whatever their current state.
            _Active = !_Active;
            for (int i = 0; i < mCameraObjects.Count; i++)
            {
                mCameraObjects[i]._Camera.gameObject.SetActive(_Active);
                mCameraObjects[i].OnPropertyUpdated();
            }
            Input.ResetInputAxes();
        }

        public void OnChangeReceiveShadowsAll()
        {
            // Flips the flag and repaints the rows; the cameras themselves are not changed here.
            _ReceiveSahdows = !_ReceiveSahdows;
            for (int i = 0; i < mCameraObjects.Count; i++)
            {
                mCameraObjects[i].OnPropertyUpdated();
            }
        }

        public void OnChangeCastShadowsAll()
        {
        }
    }
}
