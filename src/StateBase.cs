/*
 * Base for behaviours that act as one state of a DalvarenFSM. On wake it settles its state ID,
 * finds its controller and passes Init and DeInit to the matching finite state, then runs the
 * OnAwake hook. Between Init and DeInit it tracks the GUI panels it shows, hiding them or
 * switching their interactivity as a group.
 */
using System.Collections.Generic;
using SelneRa;
using UnityEngine;

public abstract class StateBase : MonoBehaviour{
   // reference to the FSM component.
   [HideInInspector]public DalvarenFSM fsm;
   public string stateID;
   [HideInInspector]public bool isRunning = false;

   protected List<GuiPanel> activePanels;
   protected GuiPanel lastPanel;

   private void Awake() {
      // An empty ID falls back to the object name cut before "Logic", so "MenuLogic" becomes
      // "Menu"; a name that starts with "Logic" is kept whole.
      if (stateID == string.Empty){
         stateID = gameObject.name;
         int indexOf = stateID.IndexOf("Logic");
         if (indexOf > 0){
            stateID = stateID.Substring(0, indexOf);
         }
      }

      if (fsm == null){
         // Without an assigned fsm, the parent must carry the DalvarenFSM.
         fsm = transform.parent.GetComponent<DalvarenFSM>();
         if (fsm == null)
            CGDebug.LogWarning("No controlling FSM was set.");
      }

      fsm[stateID].Subscribe(Init, DeInit);

      OnAwake();
   }

   protected virtual void OnAwake() {}

   protected virtual void Init(){
      isRunning = true;
      // AddPanel and the other panel methods use this list, so they must run after Init.
      activePanels = new List<GuiPanel>();
   }

   protected virtual void DeInit(){
      isRunning = false;
   }

   protected void AddPanel(GuiPanel panel){
      AddPanel(panel, false);
   }

   protected void AddPanel(GuiPanel panel, bool animate){
      lastPanel = panel;
      activePanels.Add(panel);
      panel.Show(animate);
   }

   protected void RemovePanel(GuiPanel panel){
      RemovePanel(panel, false);
   }

   protected void RemovePanel(GuiPanel panel, bool animate){
      if (!activePanels.Contains(panel))
         return;

      activePanels.Remove(panel);
      panel.Hide(animate);
   }

   protected void RemoveLastPanel(bool animate){
      activePanels.Remove(lastPanel);
      lastPanel.Hide(animate);
      lastPanel = null;
   }

   protected void RemoveAllPanels(bool animate = false){
      foreach (var panel in activePanels)
      {
         panel.Hide(animate);
      }

      // The list is replaced rather than cleared, after every panel in it has been hidden.
      activePanels = new List<GuiPanel>();
   }

   protected void DeactivateAllPanels(){
      foreach (var panel in activePanels)
      {
         panel.isInteractive = false;
      }
   }

   protected void ActivateAllPanels(){
      foreach (var panel in activePanels)
      {
         panel.isInteractive = true;
      }
   }
}
