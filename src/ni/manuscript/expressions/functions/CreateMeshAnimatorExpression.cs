/*
 * Defines the manuscript function "createMeshAnimator", which spawns a mesh-animated entity in a
 * single call. unSerialize loads its settings: name, sequence, object name, camera, position,
 * scale, angle, HSBA color, optional tiling and binding. serialize writes them back with default
 * values left out, and clone copies them field by field. execute reads only these fields. It
 * creates the entity, configures its blackboard, animator and transform, applies color and tiling,
 * refreshes the shader, optionally binds the entity, and returns true.
 */
using System;
using Core;
using Components;
using Spots;
using App;
using ni.serialization;
using ni.utils.color;
using ni.manuscript;
using ni.animation.mesh;
using UnityEngine;
using ni.utils.str;
using ni.utils;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions
{
    public class CreateMeshAnimatorExpression : BaseFunctionExpression
    {
        Str myName;
        Str mySequence;
        Str myObjName;
        int myCamera;
        float myX;
        float myY;
        float myZ;
        float myScaleX;
        float myScaleY;
        float myAngle;
        bool myBind;
        /// <summary>
        /// Hue, saturation, lightness and alpha are kept in x, y, z and w in the engine's units.
        /// serialize and unSerialize convert them to and from the editor's integer units through
        /// ColorUtil.
        /// </summary>
        Vector4 myHSBA;
        /// <summary>
        /// When false, the tiling scales are neither written nor applied, although unSerialize
        /// still reads them and falls back to 1.
        /// </summary>
        bool myUseTiling;
        float myTilingScaleX;
        float myTilingScaleY;

        public CreateMeshAnimatorExpression()
            : base( "createMeshAnimator" )
        {

        }

        public override IManuscriptExpression create()
        {
            return new CreateMeshAnimatorExpression();
        }

        public override IManuscriptExpression clone()
        {
            CreateMeshAnimatorExpression e = (CreateMeshAnimatorExpression)base.clone();

            e.myName = myName;
            e.mySequence = mySequence;
            e.myObjName = myObjName;

            e.myCamera = myCamera;

            e.myX = myX;
            e.myY = myY;
            e.myZ = myZ;

            e.myScaleX = myScaleX;
            e.myScaleY = myScaleY;

            e.myAngle = myAngle;
            e.myBind = myBind;

            e.myHSBA = myHSBA;

            e.myUseTiling = myUseTiling;

            e.myTilingScaleX = myTilingScaleX;
            e.myTilingScaleY = myTilingScaleY;

            return e;
        }

        /// <summary>
        /// The name is always written. Each other key is written only when it differs from the
        /// value unSerialize falls back to: 0 for position, angle and hue/saturation/lightness, 1
        /// for scales, false for flags. Example: scaleX 1 and scaleY 2 writes only scaleY. Alpha is
        /// written only when it is below 1.
        /// </summary>
        public override void serialize( JsonSerializer serializer )
        {
            base.serialize( serializer );

            serializer.add( "name", myName.String );

            if (!Str.isNullOrEmpty( mySequence ))
                serializer.add( "sequence", mySequence.String );

            if (!Str.isNullOrEmpty( myObjName ))
                serializer.add( "objName", myObjName.String );

            if (myHSBA.x != 0)
                serializer.add( "hue", ColorUtil.unityHueToEditorHue( myHSBA.x ) );
            if (myHSBA.y != 0)
                serializer.add( "saturation", ColorUtil.unitySaturationToEditorSaturation( myHSBA.y ) );
            if (myHSBA.z != 0)
                serializer.add( "lightness", ColorUtil.unityLightnessToEditorLightness( myHSBA.z ) );
            if (myHSBA.w < 1)
                serializer.add( "alpha", ColorUtil.unityAlphaToEditorAlpha( myHSBA.w ) );

            serializer.add( "camera", myCamera );

            if (myX != 0) serializer.add( "x", myX );
            if (myY != 0) serializer.add( "y", myY );
            if (myZ != 0) serializer.add( "z", myZ );

            if (myScaleX != 1) serializer.add( "scaleX", myScaleX );
            if (myScaleY != 1) serializer.add( "scaleY", myScaleY );

            if (myAngle != 0) serializer.add( "angle", myAngle );

            if (myUseTiling)
            {
                serializer.add( "useTiling", myUseTiling );
                if (myTilingScaleX != 1) serializer.add( "tilingScaleX", myTilingScaleX );
                if (myTilingScaleY != 1) serializer.add( "tilingScaleY", myTilingScaleY );
            }

            if (myBind)
                serializer.add( "bind", myBind );
        }

        public override void unSerialize( JsonSerializer serializer )
        {
            myName = serializer.getStr( "name" );
            mySequence = serializer.getStr( "sequence" );
            myObjName = serializer.getStr( "objName" );

            myCamera = serializer.getInt( "camera", 0 );

            myX = serializer.getFloat( "x", 0 );
            myY = serializer.getFloat( "y", 0 );
            myZ = serializer.getFloat( "z", 0 );

            myScaleX = serializer.getFloat( "scaleX", 1 );
            myScaleY = serializer.getFloat( "scaleY", 1 );

            myAngle = serializer.getFloat( "angle", 0 );

            myBind = serializer.getBool( "bind", false );

            // Color keys are stored as editor integers. A missing hue, saturation or lightness
            // reads as 0 and a missing alpha as 100, before conversion.
            float r = ColorUtil.editorHueToUnityHue( serializer.getInt( "hue", 0 ) );
            float g = ColorUtil.editorSaturationToUnitySaturation( serializer.getInt( "saturation", 0 ) );
            float b = ColorUtil.editorLightnessToUnityLightness( serializer.getInt( "lightness", 0 ) );
            float a = ColorUtil.editorAlphaToUnityAlpha( serializer.getInt( "alpha", 100 ) );

            myHSBA = new Vector4( r, g, b, a );

            myUseTiling = serializer.getBool( "useTiling", false );
            myTilingScaleX = serializer.getFloat( "tilingScaleX", 1 );
            myTilingScaleY = serializer.getFloat( "tilingScaleY", 1 );

            base.unSerialize( serializer );
        }

        public override bool execute( Manuscript script, float deltaTime )
        {
            // A new entity is created on every execution, so running the expression twice spawns
            // two animators.
            Entity entity = EntityUtils.createEntityForAnimator( myName, -1, null, null, SequenceSwitchType.Normal, null );
            BlackboardComponent vc = entity.getComponent<BlackboardComponent>( BlackboardComponent.index );

            // The object name is applied only when set; an empty name leaves the blackboard as
            // created.
            if (!Str.isNullOrEmpty( myObjName ))
            {
                vc.SetNameComponentData( myObjName );
            }

            MeshAnimator meshComponent = entity.getComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index ).GetMeshAnimator();
            meshComponent.setCameraIndex( myCamera );

            // An empty sequence leaves the animator on whatever sequence it got at creation.
            if (!Str.isNullOrEmpty( mySequence ))
            {
                meshComponent.setSequence( mySequence, SequenceSwitchType.Normal );
            }

            EntityTransform transformComponent = entity.getComponent<EntityTransform>( EntityTransform.index );
            transformComponent.SetX( myX );
            transformComponent.SetY( myY );
            transformComponent.SetZ( myZ );
            transformComponent.SetXYAngle( myAngle );
            transformComponent.SetScale( myScaleX, myScaleY );

            meshComponent.HSBA = myHSBA;

            if (myUseTiling)
                meshComponent.rendererHolder.tiling( myTilingScaleX, myTilingScaleY );

            // Called after HSBA and tiling are assigned, so the shader update runs with this
            // entity's final values.
            meshComponent.updateShader();

            // Binding comes last, once sequence, transform and appearance are all set.
            if (myBind)
                GameContext.gameObjectDescriptorManager.bindEntity( entity, null );

            // The whole setup happens within this one call.
            return true;
        }
    }
}
