/*
 * Shows special resource variables as inventory slots taken from a fixed pool. When the panel is
 * created, the pool is filled with the boot manager's maximum button count. A value listener on
 * each special resource takes a slot from the pool when the value becomes positive, updates it
 * while the value stays positive, and returns it when the value falls to zero or below. A resource
 * that finds the pool empty waits in a queue and takes the next freed slot if its value is still
 * positive. The pool, queue, slot map and listener IDs are static, so every panel shares them, and
 * they are cleared when a level unloads.
 */
using System.Collections.Generic;
using App;
using Events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.windows.inventory {
  public class InventoryPanel : ItemContainer<InventoryComponent> {
    /// <summary>
    /// Stores the listener ID for each resource variable, so each listener can be removed on reset
    /// or when the panel is initialized again.
    /// </summary>
    private static readonly KeyedRegistry<CalcVar, ulong> myListenersID = new KeyedRegistry<CalcVar, ulong>(true, "InventoryPanel.myListenersID");
    private static readonly Queue<Str> myResourcesQueue = new Queue<Str>();
    private static readonly Stack<InventoryComponent> myComponentsPool = new Stack<InventoryComponent>();
    private static readonly KeyedRegistry<Str, InventoryComponent> myInventoryComponentsMap = new KeyedRegistry<Str, InventoryComponent>(true, "InventoryPanel.myInventoryComponentsMap");
    
    static InventoryPanel() {
      // The handler is registered in the static constructor, so the reset runs on every level
      // unload once the type is in use.
      GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(_ => { resetAll(); });
    }

    public override void onObjectCreated() {
      base.onObjectCreated();
      // Fills the pool with maxInventoryButtonsCount hidden slots, so a count of 4 gives 4 slots.
      // This class creates no further slots later.
      for(int i = GameContext.GetBootManager().maxInventoryButtonsCount - 1; i >= 0; --i) {
        pushComponentToPool(addItem());
      }
    }

    public void initialize() {
      createResourcesAmountUpdaters();
    }

    private static void resetAll() {
      myResourcesQueue.Clear();
      myComponentsPool.Clear();
      myInventoryComponentsMap.clear();
      // Each stored listener is removed from its variable before the registry is cleared.
      for(int i = myListenersID.size() - 1; i >= 0; --i) {
        myListenersID.getKeyAt(i).removeValueListener(myListenersID.getValueAt(i));
      }
      myListenersID.clear();
    }
    
    /// <summary>
    /// With a free slot, the variable is mapped to it, and the slot is filled, shown, inserted and
    /// laid out. Otherwise the name is queued, at most once, to wait for a freed slot.
    /// </summary>
    private void tryInitializeComponent(Str varName, int value) {
      if(myComponentsPool.Count > 0) {
        InventoryComponent component = myComponentsPool.Pop();
        myInventoryComponentsMap.set(varName, component);
        component.initialize(LogicHelper.getIcon2Name(varName), value);
        component.setActive(true);
        component.IgnoredChildForResize = false;
        insertItem(component, XOffsetBetweenElements, YOffsetBetweenElements);
        if(Parent != null) {
          Parent.layout();
        }
      }
      else {
        if(!myResourcesQueue.Contains(varName)) {
          myResourcesQueue.Enqueue(varName);
        }
      }
    }

    private static Str tryGetNewVarFromQueue(out int value) {
      LogicManager logicManager = GameContext.logicManager;
      while(myResourcesQueue.Count > 0) {
        Str varName = myResourcesQueue.Dequeue();
        float varValue = logicManager.getVariable(varName).getValue();
        // Queued names whose value has since dropped to zero or below are discarded. When none
        // remain, the method returns null with a value of 0.
        if(varValue > 0) {
          value = TypeConvert.asInt(varValue);
          return varName;
        }
      }
      value = 0;
      return null;
    }

    private void setComponentValue(Str varName, int value) {
      InventoryComponent component = myInventoryComponentsMap.get(varName);
      if(component == null) { // Не был создан для этой переменной
        if(value > 0) {
          tryInitializeComponent(varName, value);
        }
        return;
      }

      // A value at or below zero frees the slot, and the freed slot goes straight to the first
      // queued variable whose value is still positive.
      if(value <= 0) {
        pushComponentToPool(component);
        myInventoryComponentsMap.remove(varName);
        Str newVar = tryGetNewVarFromQueue(out int newValue);
        if(!Str.isNullOrEmpty(newVar)) {
          tryInitializeComponent(newVar, newValue);
        }
        return;
      }
      
      component.setValue(value);
    }

    private void pushComponentToPool(InventoryComponent component) {
      myComponentsPool.Push(component);
      component.setActive(false);
      component.IgnoredChildForResize = true;
      removeItem(component, false);
      if(Parent != null) {
        Parent.layout();
      }
    }

    private void createResourcesAmountUpdaters() {
      List<CalcVar> specialResources = GameContext.logicManager.getVariables(SystemStrings.str_specialResources);
      for(int i = specialResources.Count - 1; i >= 0; --i) {
        CalcVar specRes = specialResources[i];
        // The listener converts the new float value to an int and passes it to setComponentValue,
        // which handles creating, updating and releasing slots.
        ulong listenerID = specRes.addValueListener((calc, oldValue, newValue) => {
          setComponentValue(calc.getName(), TypeConvert.asInt(newValue));
        });
        // A positive current value is applied now, so resources already held get a slot without
        // waiting for a change.
        float currentValue = specRes.getValue();
        if(currentValue > 0) {
          setComponentValue(specRes.getName(), TypeConvert.asInt(currentValue));
        }
        // A panel initialized again takes off the listener it added before, so each resource
        // keeps one listener and resetAll removes it.
        if(myListenersID.ContainsKey(specRes)) {
          specRes.removeValueListener(myListenersID.get(specRes));
        }
        myListenersID.set(specRes, listenerID);
      }
    }
  }
}
