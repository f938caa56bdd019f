/*
 * Holds the per-key animation values for a mesh animator and moves them between JSON and the
 * running object. Each KeyParameter subclass writes its fields as separate one-key items, and
 * unSerialize reads one such item back into the matching parameter of a list, creating it on first
 * use. During playback, processTween is called on a parameter with a start and a finish key; it
 * interpolates every field linearly and pushes the results onto the animator's transform or shader
 * values. KeyParameters is a separate flat record of optional position, scale and angle values;
 * applyTransform writes them, falling back to the object's current values for any that were
 * absent.
 */
using System;
using ni;
using System.Collections.Generic;
using ni.utils.str;
using ni.serialization;
using ni.game.based;
using Components;
using UnityEngine;

namespace ni.animation.mesh
{
    /// <summary>
    /// Base of the animatable key values; the three nested subclasses pass a shared name and a
    /// value of 0 to the base.
    /// </summary>
    public abstract class KeyParameter
    {
        /// <summary>
        /// Shared names handed to the base constructor, created once for all instances.
        /// </summary>
        static readonly Str str_nope = Str.create( "nope" );
        static readonly Str str_color = Str.create( "color" );
        static readonly Str str_transform = Str.create( "transform" );

        /// <summary>
        /// Carries no fields of its own, so it keeps the base serialize and the empty processTween;
        /// its item "nope": 0 matches no case in unSerialize and is ignored on reading.
        /// </summary>
        public class Nope : KeyParameter
        {
            public Nope()
                : base( str_nope, 0f )
            {
            }
        }

        /// <summary>
        /// Position, 2D scale, angle and an optional second scale and angle, all interpolated
        /// together in processTween.
        /// </summary>
        public class TransformParameter : KeyParameter
        {
            public TransformParameter()
                : base( str_transform, 0f )
            {
            }

            #region  Animated_parameters

            /// <summary>
            /// The defaults give an untouched key: zero offset, scale 1 and angle 0. They stay in
            /// force for any field that unSerialize does not find.
            /// </summary>
            float myX = 0;
            float myY = 0;
            float myZ = 0;
            float myScaleX = 1f;
            float myScaleY = 1f;
            float myAngle = 0f;
            bool myUseViewDeform = false;
            float myViewScaleX = 1f;
            float myViewScaleY = 1f;
            float myViewAngle = 0f;

            /// <summary>
            /// Neither serialize nor unSerialize handles these flags, so they only take effect when
            /// code sets them on a live instance.
            /// </summary>
            bool mySuppressY = false;
            bool mySuppressZ = false;

            public float Angle
            {
                get { return myAngle; }
                set { myAngle = value; }
            }

            public float ScaleX
            {
                get { return myScaleX; }
                set { myScaleX = value; }
            }

            public float ScaleY
            {
                get { return myScaleY; }
                set { myScaleY = value; }
            }

            public bool UseViewDeform
            {
                get { return myUseViewDeform; }
                set { myUseViewDeform = value; }
            }

            public float ViewAngle
            {
                get { return myViewAngle; }
                set { myViewAngle = value; }
            }

            public float ViewScaleX
            {
                get { return myViewScaleX; }
                set { myViewScaleX = value; }
            }

            public float ViewScaleY
            {
                get { return myViewScaleY; }
                set { myViewScaleY = value; }
            }

            public float X
            {
                get { return myX; }
                set { myX = value; }
            }

            public float Y
            {
                get { return myY; }
                set { myY = value; }
            }

            public float Z
            {
                get { return myZ; }
                set { myZ = value; }
            }

            public bool SuppressZ
            {
                get
                {
                    return mySuppressZ;
                }
                set
                {
                    mySuppressZ = value;
                }
            }

            public bool SuppressY
            {
                get
                {
                    return mySuppressY;
                }
                set
                {
                    mySuppressY = value;
                }
            }

            #endregion

            /// <summary>
            /// Writes each field as its own array item with one key, which is the shape that
            /// unSerialize expects when it reads the first key of each item.
            /// </summary>
            public override void serialize( JsonSerializer.Array serializerItem )
            {
                serializerItem.addItem().add( "x", myX );
                // With SuppressY or SuppressZ set, that coordinate is left out, so after a reload
                // it keeps its default of 0.
                if ( !mySuppressY )
                    serializerItem.addItem().add( "y", myY );
                if ( !mySuppressZ )
                    serializerItem.addItem().add( "z", myZ );

                serializerItem.addItem().add( "scaleX", myScaleX );
                serializerItem.addItem().add( "scaleY", myScaleY );
                serializerItem.addItem().add( "angle", myAngle );
                serializerItem.addItem().add( "useViewDeform", myUseViewDeform );
                serializerItem.addItem().add( "viewScaleX", myViewScaleX );
                serializerItem.addItem().add( "viewScaleY", myViewScaleY );
                serializerItem.addItem().add( "viewAngle", myViewAngle );
            }

            /// <summary>
            /// The suppress flags come from the instance this is called on, while every
            /// interpolated value comes from the start and finish keys, so the caller picks which
            /// key's flags apply.
            /// </summary>
            public override void processTween( MeshAnimator ma, int frame, int framesCount, KeyParameter startTweenParam, KeyParameter finishTweenParam = null )
            {
                EntityTransform transform = ma.TransformDataComponent;
                // Both casts assume the keys are TransformParameter instances; a key of another
                // subclass throws InvalidCastException here.
                TransformParameter startTweenTransformParameter = (TransformParameter)startTweenParam;
                TransformParameter finishTweenTransformParameter = (TransformParameter)finishTweenParam;

                // The ease call gets the start value and the change to the finish value; for
                // example, X going from 2 to 6 passes 2 and 4.
                transform.SetX( global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount,
                             startTweenTransformParameter.X,
                             finishTweenTransformParameter.X - startTweenTransformParameter.X ) );

                if ( !mySuppressY )
                {
                    // For a shadow part, Y is never set here, even when it is not suppressed.
                    if ( ma.PartType != PartTypeEnum.shadow )
                        transform.SetY( global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount,
                             startTweenTransformParameter.Y,
                             finishTweenTransformParameter.Y - startTweenTransformParameter.Y ) );

                }

                // For a fup part, Z is left untouched; applyTransform likewise keeps the scene Z
                // for this part type.
                if ( !mySuppressZ )
                    if ( ma.PartType != PartTypeEnum.fup )
                        transform.SetZ( global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount,
                            startTweenTransformParameter.Z,
                            finishTweenTransformParameter.Z - startTweenTransformParameter.Z ) );

                float scaleX = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount,
                                startTweenTransformParameter.ScaleX,
                                finishTweenTransformParameter.ScaleX - startTweenTransformParameter.ScaleX );

                float scaleY = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount,
                                startTweenTransformParameter.ScaleY,
                                finishTweenTransformParameter.ScaleY - startTweenTransformParameter.ScaleY );

                float angle = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenTransformParameter.Angle,
                    finishTweenTransformParameter.Angle - startTweenTransformParameter.Angle );

                // View deform turns on if either key uses it. When only one key has it set, the
                // other key's view scale and angle (1, 1 and 0 by default) still act as the
                // interpolation endpoint.
                if ( startTweenTransformParameter.UseViewDeform || finishTweenTransformParameter.UseViewDeform )
                {
                    transform.SetUseViewDeform( true );
                    float viewScaleX = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenTransformParameter.ViewScaleX,
                        finishTweenTransformParameter.ViewScaleX - startTweenTransformParameter.ViewScaleX );
                    float viewScaleY = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenTransformParameter.ViewScaleY,
                        finishTweenTransformParameter.ViewScaleY - startTweenTransformParameter.ViewScaleY );
                    float viewAngle = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenTransformParameter.ViewAngle,
                        finishTweenTransformParameter.ViewAngle - startTweenTransformParameter.ViewAngle );
                    transform.SetViewScale( viewScaleX, viewScaleY );
                    transform.SetViewAngle( viewAngle );
                }
                else
                    transform.SetUseViewDeform( false );

                // Scale and angle are set after the view-deform branch, and ApplyChanges is called
                // once after every setter in this method.
                transform.SetScale( scaleX, scaleY );
                transform.SetXYAngle( angle );
                transform.ApplyChanges();
            }
        }

        /// <summary>
        /// Colour adjustments (hue, saturation, brightness, alpha and per-channel tint), blend
        /// settings and an optional list of hue changes, which processTween copies onto the
        /// animator's shader values.
        /// </summary>
        public class ColorParameter : KeyParameter
        {
            public ColorParameter()
                : base( str_color, 0f )
            {
            }

            #region  Animated_parameters

            /// <summary>
            /// With alpha and the RGB tints at 1 and the rest at 0, a fresh key starts from these
            /// values until unSerialize overwrites them.
            /// </summary>
            float myTint = 0;
            float myHue = 0;
            float mySaturation = 0;
            float myBrightness = 0;
            float myAlpha = 1f;
            float myRedTint = 1f;
            float myGreenTint = 1f;
            float myBlueTint = 1f;
            bool myIsBlending = false;
            /// <summary>
            /// These defaults are the same values that serialize compares against when it decides
            /// whether to write the field.
            /// </summary>
            int mySrcMode = 5;
            int myDstMode = 1;
            /// <summary>
            /// Null means no hue changes, and serialize then writes no hueChanges item at all.
            /// </summary>
            List<HueChange> myHueChangeList = null;

            public float Alpha
            {
                get
                {
                    return myAlpha;
                }
                set
                {
                    myAlpha = value;
                }
            }

            public float BlueTint
            {
                get
                {
                    return myBlueTint;
                }
                set
                {
                    myBlueTint = value;
                }
            }

            public float Brightness
            {
                get
                {
                    return myBrightness;
                }
                set
                {
                    myBrightness = value;
                }
            }

            public float GreenTint
            {
                get
                {
                    return myGreenTint;
                }
                set
                {
                    myGreenTint = value;
                }
            }

            public float Hue
            {
                get
                {
                    return myHue;
                }
                set
                {
                    myHue = value;
                }
            }

            public float RedTint
            {
                get
                {
                    return myRedTint;
                }
                set
                {
                    myRedTint = value;
                }
            }

            public float Saturation
            {
                get
                {
                    return mySaturation;
                }
                set
                {
                    mySaturation = value;
                }
            }

            public float Tint
            {
                get
                {
                    return myTint;
                }
                set
                {
                    myTint = value;
                }
            }

            public bool IsBlending
            {
                get
                {
                    return myIsBlending;
                }
                set
                {
                    myIsBlending = value;
                }
            }

            public int SrcMode
            {
                get
                {
                    return mySrcMode;
                }
                set
                {
                    mySrcMode = value;
                }
            }

            public int DstMode
            {
                get
                {
                    return myDstMode;
                }
                set
                {
                    myDstMode = value;
                }
            }

            public List<HueChange> HueChangeList
            {
                get
                {
                    return myHueChangeList;
                }

                set
                {
                    myHueChangeList = value;
                }
            }

            #endregion

            /// <summary>
            /// The eight float fields are always written. The blend flag and modes are written only
            /// when they differ from their defaults, and hueChanges only when a list is present.
            /// </summary>
            public override void serialize( JsonSerializer.Array serializerItem )
            {
                serializerItem.addItem().add( "hue", Hue );
                serializerItem.addItem().add( "saturation", Saturation );
                serializerItem.addItem().add( "brightness", Brightness );
                serializerItem.addItem().add( "alpha", Alpha );
                serializerItem.addItem().add( "redTint", RedTint );
                serializerItem.addItem().add( "greenTint", GreenTint );
                serializerItem.addItem().add( "blueTint", BlueTint );
                serializerItem.addItem().add( "tint", Tint );
                // A value that is left out is restored by the field initialiser on reload. For
                // example, SrcMode 5 writes nothing and comes back as 5, while SrcMode 3 writes
                // "srcMode": 3.
                if ( IsBlending )
                    serializerItem.addItem().add( "isBlending", true );
                if ( SrcMode != 5 )
                    serializerItem.addItem().add( "srcMode", SrcMode );
                if ( DstMode != 1 )
                    serializerItem.addItem().add( "dstMode", DstMode );

                if ( myHueChangeList != null )
                {
                    // Each hue change gets its own object in a nested array; an empty, non-null
                    // list still writes an empty array.
                    JsonSerializer.Array array = serializerItem.addItem().addArray( "hueChanges", null );
                    for ( int i = 0; i < myHueChangeList.Count; i++ )
                    {
                        JsonSerializer hueChangeSerializer = array.addItem();
                        myHueChangeList[ i ].serialize( hueChangeSerializer );
                    }
                }
            }

            /// <summary>
            /// The eight float fields are interpolated between the two keys, but the blend flag,
            /// both modes and the hue-change list are taken from the instance this is called on,
            /// without interpolation.
            /// </summary>
            public override void processTween( MeshAnimator ma, int frame, int framesCount, KeyParameter startTweenParam, KeyParameter finishTweenParam = null )
            {
                ColorParameter startTweenColorParameter = (ColorParameter)startTweenParam;
                ColorParameter finishTweenColorParameter = (ColorParameter)finishTweenParam;

                float alpha = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenColorParameter.Alpha,
                    finishTweenColorParameter.Alpha - startTweenColorParameter.Alpha );
                float hue = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenColorParameter.Hue,
                    finishTweenColorParameter.Hue - startTweenColorParameter.Hue );
                float saturation = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenColorParameter.Saturation,
                    finishTweenColorParameter.Saturation - startTweenColorParameter.Saturation );
                float brightness = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenColorParameter.Brightness,
                    finishTweenColorParameter.Brightness - startTweenColorParameter.Brightness );
                float redTint = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenColorParameter.RedTint,
                    finishTweenColorParameter.RedTint - startTweenColorParameter.RedTint );
                float greenTint = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenColorParameter.GreenTint,
                    finishTweenColorParameter.GreenTint - startTweenColorParameter.GreenTint );
                float blueTint = global::ni.tween.ease.EaseLinear.easeNone( frame, framesCount, startTweenColorParameter.BlueTint,
                    finishTweenColorParameter.BlueTint - startTweenColorParameter.BlueTint );
                float tint = global::ni.tween.ease.EaseLinear.easeNone(frame, framesCount, startTweenColorParameter.Tint,
                    finishTweenColorParameter.Tint - startTweenColorParameter.Tint);

                // The values are packed as hue, saturation, brightness and alpha in one vector,
                // and red, green, blue tint and tint in the other, before they are assigned.
                Vector4 HSBA = new Vector4( hue, saturation, brightness, alpha );
                Vector4 RGBT = new Vector4(redTint, greenTint, blueTint, tint);
                ma.HSBA = HSBA;
                ma.RGBT = RGBT;
                ma.isBlending = IsBlending;
                ma.SrcMode = SrcMode;
                ma.DstMode = DstMode;
                ma.HueChangeList = HueChangeList;
                // updateShader is called last, after every value above has been assigned to the
                // animator.
                ma.updateShader();
            }
        }

        // Animatable parameter
        readonly Str myName;
        /// <summary>
        /// Only the base serialize reads this value; each subclass in this file passes 0 for it.
        /// </summary>
        readonly float myValue;

        /// <summary>
        /// Because it is private, only the nested classes can derive from KeyParameter.
        /// </summary>
        private KeyParameter( Str name, float value)
        {
            myName = name;
            myValue = value;
        }

        public Str getName()
        {
            return myName;
        }

        public float getValue()
        {
            return myValue;
        }

        /// <summary>
        /// Left empty here, so a Nope key does nothing during playback.
        /// </summary>
        public virtual void processTween( MeshAnimator ma, int frame, int framesCount, KeyParameter startTweenParam, KeyParameter finishTweenParam = null )
        {
        }

        /// <summary>
        /// Writes a single item that maps the parameter name to its value.
        /// </summary>
        public virtual void serialize( JsonSerializer.Array serializerItem )
        {
            serializerItem.addItem().add( myName.String, myValue );
        }

        /// <summary>
        /// Returns the first ColorParameter in the list, or appends a new default one and returns
        /// that. Repeated calls on one list therefore fill in a single shared instance.
        /// </summary>
        private static ColorParameter getColorParameter( List<KeyParameter> tweenParameters )
        {
            for ( int i = 0; i < tweenParameters.Count; i++ )
            {
                ColorParameter cp = tweenParameters[ i ] as ColorParameter;
                if ( cp != null )
                    return cp;
            }
            ColorParameter cp2 = new ColorParameter();
            tweenParameters.Add( cp2 );
            return cp2;
        }

        /// <summary>
        /// Works the same way as getColorParameter but for TransformParameter; on an empty list it
        /// adds a default transform key and returns it.
        /// </summary>
        private static TransformParameter getTransformParameter( List<KeyParameter> tweenParameters )
        {
            for ( int i = 0; i < tweenParameters.Count; i++ )
            {
                TransformParameter cp = tweenParameters[ i ] as TransformParameter;
                if ( cp != null )
                    return cp;
            }
            TransformParameter cp2 = new TransformParameter();
            tweenParameters.Add( cp2 );
            return cp2;
        }

        /// <summary>
        /// Reads one serialized item into the parameter list. Calling it once per item that
        /// serialize wrote rebuilds at most one TransformParameter and one ColorParameter, and keys
        /// it does not recognise change nothing.
        /// </summary>
        public static void unSerialize( List<KeyParameter> tweenParameters, JsonSerializer serializer )
        {
            // Only the first key of the item is used, which matches serialize's one-key-per-item
            // layout; any further keys in the same item are skipped.
            string str = serializer.getKeys()[ 0 ];
            switch ( str )
            {
                case "x":
                    getTransformParameter( tweenParameters ).X = serializer.getFloat( str, 0 );
                    break;
                case "y":
                    getTransformParameter( tweenParameters ).Y = serializer.getFloat( str, 0 );
                    break;
                case "z":
                    getTransformParameter( tweenParameters ).Z = serializer.getFloat( str, 0 );
                    break;
                case "scaleX":
                    getTransformParameter( tweenParameters ).ScaleX = serializer.getFloat( str, 0 );
                    break;
                case "scaleY":
                    getTransformParameter( tweenParameters ).ScaleY = serializer.getFloat( str, 0 );
                    break;
                case "angle":
                    getTransformParameter( tweenParameters ).Angle = serializer.getFloat( str, 0 );
                    break;
                case "hue":
                    getColorParameter( tweenParameters ).Hue = serializer.getFloat( str, 0 );
                    break;
                case "saturation":
                    getColorParameter( tweenParameters ).Saturation = serializer.getFloat( str, 0 );
                    break;
                case "brightness":
                    getColorParameter( tweenParameters ).Brightness = serializer.getFloat( str, 0 );
                    break;
                case "alpha":
                    getColorParameter( tweenParameters ).Alpha = serializer.getFloat( str, 0 );
                    break;
                case "redTint":
                    getColorParameter( tweenParameters ).RedTint = serializer.getFloat( str, 0 );
                    break;
                case "greenTint":
                    getColorParameter( tweenParameters ).GreenTint = serializer.getFloat( str, 0 );
                    break;
                case "blueTint":
                    getColorParameter( tweenParameters ).BlueTint = serializer.getFloat( str, 0 );
                    break;
                case "tint":
                    getColorParameter( tweenParameters ).Tint = serializer.getFloat( str, 0 );
                    break;
                case "isBlending":
                    getColorParameter( tweenParameters ).IsBlending = serializer.getBool( str, false );
                    break;
                case "srcMode":
                    getColorParameter( tweenParameters ).SrcMode = serializer.getInt( str, 0 );
                    break;
                case "dstMode":
                    getColorParameter( tweenParameters ).DstMode = serializer.getInt( str, 0 );
                    break;
                // The hue-change list is replaced rather than appended to, so a later hueChanges
                // item overrides an earlier one.
                case "hueChanges":
                    {
                        JsonSerializer.Array array = serializer.getJsonSerializerArray( str );
                        // When the array is absent, the list is still set to an empty, non-null
                        // list, so serializing again writes an empty hueChanges array.
                        getColorParameter( tweenParameters ).HueChangeList = new List<HueChange>();
                        if ( array != null )
                        {
                            for ( int i = 0; i < array.size(); i++ )
                            {
                                JsonSerializer hueChangeSerializer = array.getItem( i );
                                HueChange hueChange = new HueChange();
                                hueChange.unSerialize( hueChangeSerializer );
                                getColorParameter( tweenParameters ).HueChangeList.Add( hueChange );
                            }
                        }
                    }
                    break;
                case "useViewDeform":
                    getTransformParameter( tweenParameters ).UseViewDeform = serializer.getBool( str, false );
                    break;
                case "viewScaleX":
                    getTransformParameter( tweenParameters ).ViewScaleX = serializer.getFloat( str, 0 );
                    break;
                case "viewScaleY":
                    getTransformParameter( tweenParameters ).ViewScaleY = serializer.getFloat( str, 0 );
                    break;
                case "viewAngle":
                    getTransformParameter( tweenParameters ).ViewAngle = serializer.getFloat( str, 0 );
                    break;
            }
        }
    }
    /// <summary>
    /// Flat, optional transform values, where each value has a flag that records whether it was
    /// present in the JSON.
    /// </summary>
    public class KeyParameters : ISerializable
    {
        /// <summary>
        /// A flag that is false means "not specified". serialize then skips the value, and
        /// applyTransform keeps the object's current value in its place.
        /// </summary>
        public float myX;
        public bool myIsX = false;
        public float myY;
        public bool myIsY = false;
        public float myZ;
        public bool myIsZ = false;
        public float myScaleX;
        public bool myIsScaleX = false;
        public float myScaleY;
        public bool myIsScaleY = false;
        public float myAngle;
        public bool myIsAngle = false;

        /// <summary>
        /// Each flag is set from the bool that the read call returns, and that flag then decides
        /// whether serialize writes the value back.
        /// </summary>
        public virtual void unSerialize( JsonSerializer serializer )
        {
            // X and Y are read with the Rounded2 variant, while Z, the scales and the angle are
            // read with the plain one.
            myIsX = serializer._getFloatRounded2( "x", out myX, 0 );
            myIsY = serializer._getFloatRounded2( "y", out myY, 0 );
            myIsZ = serializer._getFloat( "z", out myZ, 0 );
            myIsScaleX = serializer._getFloat( "scaleX", out myScaleX, 0 );
            myIsScaleY = serializer._getFloat( "scaleY", out myScaleY, 0 );
            myIsAngle = serializer._getFloat( "angle", out myAngle, 0 );
        }

        public virtual void serialize( JsonSerializer serializer )
        {
            if ( myIsX )
                serializer.add( "x", myX );
            if ( myIsY )
                serializer.add( "y", myY );
            if ( myIsZ )
                serializer.add( "z", myZ );
            if ( myIsScaleX )
                serializer.add( "scaleX", myScaleX );
            if ( myIsScaleY )
                serializer.add( "scaleY", myScaleY );
            if ( myIsAngle )
                serializer.add( "angle", myAngle );
        }

        /// <summary>
        /// Writes the position and scale every time, filling absent components from the object's
        /// current transform. The angle is set only when present, and ApplyChanges runs once at the
        /// end.
        /// </summary>
        public void applyTransform(ni.game.based.BaseObject ma)
        {
            var pos = ma.TransformDataComponent;
            
            float _x;
            if ( myIsX )
                _x = myX;
            else
                _x = pos.GetX();
            float _y;
            if ( myIsY )
                _y = myY;
            else
                _y = pos.GetY();
            float _z;
            // A fup part keeps its scene-transform local Z and ignores myZ, even when the flag is
            // set.
            if ( ma.PartType == PartTypeEnum.fup )
            {
                pos.SetPositionXYZ( _x, _y, ma.transform.localPosition.z );
            }
            else
            {
                if ( myIsZ )
                    _z = myZ;
                else
                    _z = pos.GetZ();
                pos.SetPositionXYZ( _x, _y, _z );
            }
                
            float _scaleX;
            if ( myIsScaleX )
                _scaleX = myScaleX;
            else
                _scaleX = pos.GetScaleX();
            float _scaleY;
            if ( myIsScaleY )
                _scaleY = myScaleY;
            else
                _scaleY = pos.GetScaleY();
            pos.SetScale( _scaleX, _scaleY );
            // When no angle was read, the current angle is left as it is.
            if ( myIsAngle )
                pos.SetXYAngle( myAngle );
            pos.ApplyChanges();
        }
    }
}
