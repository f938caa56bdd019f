/*
 * Top panel that shows the amount of each resource. initialize adds one item per resource, in the
 * order given by the game data model. Each item gets the resource's icon and a text bound through
 * ResourceAmountUpdater to its logic variable; resources without a variable are logged and
 * skipped. Every updater is unlistened when the panel is destroyed. setPosition places the panel
 * at the camera's top edge.
 */
using App;
using App.Processing;
using Spots;
using ni.game.based.text;
using ni.ui.levelui;
using ni.utils.str;
using ni.events;
using System;
using System.Collections.Generic;
using UnityEngine;
using ni.ui;
using ni.animation.mesh;
using ni.ui.alignment;
using ni.utils;
using ni.utils.calc;
using ni.animation;
using ni.camera;
using ni.game.based;
using ni.game.logic;
using ni.ui.controls;
using ni.utils.math;

namespace rescueteam.ui.panel;

public class RescueTeamStatusPanel : MeshAnimator
{
    private readonly List<ResourceAmountUpdater> myListeners = new();

    public void initialize()
    {
        Str[] allResources = GameContext.GetBootManager().getGameDataModel().getResourcesOrder();
        var itemContainer = findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemsContainer");
        for (var i = 0; i < allResources.Length; i++)
        {
            var ids = allResources[i];
            CalcVar cv = GameContext.logicManager.getVariable(ids, 0f);
            if (cv == null)
            {
                GameContext.GetLogger(LogLevel.error)?.Log("red", 
                    "Не создана переменная с именем ="+ids+" .Нужно поправить вкладку");
                continue;
            }
            MeshAnimator item = itemContainer.addItem();
            Str icon2Name = LogicHelper.getIcon2Name(ids);
            MeshAnimator customIcon = RescueTeamUIHelper.addProduceIcon(item, icon2Name);
            TextObjectTMP text = RescueTeamUIHelper.getProduceText(item);
            // Each updater is kept so the destroy handler below can unlisten it.
            myListeners.Add(new ResourceAmountUpdater(cv, text, customIcon));
        }
        
        // Laid out once, after all items are added.
        itemContainer.layout();
        addDestroyHandler(new HookHandler(delegate
        {
            for (var i = 0; i < myListeners.Count; i++)
            {
                myListeners[i].unlisten();
            }
        }));
    }
    public void setPosition()
    {
        Vector3 p = transform.localPosition;
        Bounds b = getMaxAABB();
        // Тут нет конст переменных для x и offset, т.к. на данных окнах не нужно привязывать их к границе. В целом поведением как и минимап
        TransformDataComponent.SetPositionXYZ(
            -b.max.x / 2,
            CameraUtils.getMaxY(),
            p.z
        );
        TransformDataComponent.ApplyChanges();
    }
}
