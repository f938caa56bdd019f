/*
 * Keeps a per-entity list of dots (points with id, data tag, owner, position, angle and flags)
 * alongside static registries of global and local dots loaded from one text file per dot.
 * LoadConfig fills the static maps from a registry file that lists those per-dot files;
 * PublishDot, PublishLocalDot and the Unregister methods change the maps and write the dot's file
 * through SaveDot, which then rebuilds the registry from the dots directory. On unSerialize, a
 * component's list is filled by matching saved ids against its own list and the local registry,
 * and serialize writes back only dots that are new or moved relative to their global copy. Static
 * helpers find a dot on an entity by its data tag and turn its offset into a world position
 * through the entity's EntityTransform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ni.game.spots;
using ni.serialization;
using ni.utils.str;
using ni.game.logic;
using ni.game.based;
using UnityEngine;
using App;
using Animation2;
using Collections;
using Components;
using Core;
using Entity = Core.Entity;

namespace Spots
{
    public class DotsComponent: ComponentKey
    {
        /// <summary>
        /// Type index from TypeRegistry, passed to getComponentByIndex to fetch this component from
        /// an entity.
        /// </summary>
        public static readonly int index = TypeRegistry.GetInfo( typeof(DotsComponent) ).GetIndex();
        
        private readonly ItemList<Dot> myDots = new ItemList<Dot>( 8 );
        readonly HashSet<Guid> myBusyDots = new HashSet<Guid>();    // dots, that occupied by dizzy powerup

        /// <summary>
        /// Static registries shared by every instance and cleared only in LoadConfig: local dots by
        /// id, global dots by id, global dots grouped by owner, and all global dots in registration
        /// order.
        /// </summary>
        static readonly HashMap<Guid, Dot> myLocalDotsById = new HashMap<Guid, Dot>( true, "DotsComponent.myLocalDotsById" );
        static readonly HashMap<Guid, Dot> myGlobalDotsById = new HashMap<Guid, Dot>( true, "DotsComponent.myGlobalDotsById" );
        static readonly HashMap<Str, ItemList<Dot>> myGlobalDotsByOwner = new HashMap<Str, ItemList<Dot>>( true, "DotsComponent.myGlobalDotsByOwner" );
        static readonly ItemList<Dot> myGlobalDots = new ItemList<Dot>( 8 );
        /// <summary>
        /// Dot type names read from "dotTypes" in the dots config and written back by SaveDotTypes.
        /// </summary>
        static readonly List<Str> DOT_TYPES = new List<Str>();
        static readonly Str strConfigDotsConfig = Str.create("Config/dotsConfig");
        static readonly Str strConfigDotsRegistry = Str.create("Config/do_not_commit_me_dotsConfig");
        /// <summary>
        /// Directory holding one .txt file per dot, named by the dot's id; SaveDot writes here and
        /// SaveDotsRegistry lists it.
        /// </summary>
        private static string dotsPath = "Assets/Resources/Common/Config/dots/";
        
        public override void ResetDots()
        {
            // Clears only this instance's dots and busy marks; the static registries are
            // untouched.
            myDots.clear();
            myBusyDots.Clear();
        }

        public EntityList<Dot> GetDots()
        {
            return myDots;
        } 

        public override void Cleanup()
        {
            
        }

        public void UnmarkBusy(Guid dotId)
        {
            myBusyDots.Remove( dotId );
        }

        public void MarkBusy(Guid dotId)
        {
            myBusyDots.Add( dotId );
        }

        public bool IsBusy(Guid dotId)
        {
            return myBusyDots.Contains( dotId );
        }

        /// <summary>
        /// Appends the dot to this component's list without registering it; unSerialize and
        /// CloneDotsByData attach dots this way.
        /// </summary>
        public void RemoveDot(Dot dot)
        {
            myDots.add( dot );
        }

        /// <summary>
        /// Detaches a dot: a globally registered one is unregistered and its file rewritten as
        /// deleted, a local one leaves the local registry, and then the dot is removed from this
        /// component's list.
        /// </summary>
        public void AddDot(Dot dot)
        {
            if( IsRegistered( dot ) )
            {
                UnregisterDot( dot );
            }
            
            if( dot.myIsLocalDot )
            {
                UnregisterLocalDot( dot );
            }

            myDots.remove( dot );
        }

        public List<Dot> FilterDots(List<Dot> list)
        {
            return myDots.getItemsByName(list);
        }

        
        /// <summary>
        /// Linear scan of this component's own dots only; the static registries are not consulted.
        /// </summary>
        public Dot FindDotById( Guid id )
        {
            for( int i = 0; i < myDots.size(); ++i )
            {
                if( myDots.getItem( i ).myId == id )
                {
                    return myDots.getItem( i );
                }
            }

            return null;
        }

        public static List<Str> GetDotTypes()
        {
            return DOT_TYPES;
        }

        /// <summary>
        /// Visits global dots in registration order and stops at the first callback that returns
        /// false.
        /// </summary>
        public static void ForEachGlobalDot( ChildVisitor<Dot> callback )
        {
            for( int i = 0; i < myGlobalDots.size(); ++i )
            {
                Dot dot = myGlobalDots.getItem( i );
                if( !callback( dot ) )
                    break;
            }
        }

        /// <summary>
        /// Callers such as CloneDotsByData and registerDot treat a null result as an owner with no
        /// dots.
        /// </summary>
        public static EntityList<Dot> GetDotsByOwner( Str owner )
        {
            return myGlobalDotsByOwner[owner];
        }

        /// <summary>
        /// Clearing every static map first makes a reload replace, rather than add to, dots loaded
        /// or published earlier.
        /// </summary>
        public static void LoadConfig()
        {
            DOT_TYPES.Clear();
            myGlobalDots.clear();
            myGlobalDotsById.Clear();
            myGlobalDotsByOwner.Clear();

            myLocalDotsById.Clear();

            JsonSerializer d = JsonSerializer.createFromCommonTextFile( strConfigDotsConfig, false );
            if( d != null )
            {
                JsonSerializer.Array dotTypes = d.getJsonSerializerArray( "dotTypes" );
                for(int i=0; i<dotTypes.size(); i++)
                {
                    Str dotType = dotTypes.getItem( i ).getStr( "type" );
                    DOT_TYPES.Add( dotType );
                }
            }

            // The registry lists per-dot files by "path"; each is read on its own, and files that
            // fail to load, are marked deleted, or carry no parsable id are skipped.
            d = JsonSerializer.createFromCommonTextFile( strConfigDotsRegistry, false );
            if( d != null )
            {
                JsonSerializer.Array allDots = d.getJsonSerializerArray( "allDots" );
                for(int i=0; i<allDots.size(); i++)
                {
                    JsonSerializer x = JsonSerializer.createFromCommonTextFile( allDots.getItem( i ).getStr( "path" ), false );

                    if( x != null )
                    {
                        bool dotDeleted = x.getBool( "deleted", false ); 
                        
                        if( !dotDeleted )
                        {
                            Guid dotId = ParseDotId( x.getString( "id", "" ) );

                            if( dotId != default )
                            {
                                Dot dot = new Dot();
                                dot.myId = dotId;
                                dot.myData = x.getStr( "data" );
                                dot.myOwner = x.getStr( "owner" );
                                // Missing fields fall back to position 0, visible, unlocked, angle
                                // 270 and non-local; unSerialize uses the same 270 default.
                                dot.myPosition = new Vector3( x.getFloat( "x", 0 ), x.getFloat( "y", 0 ), x.getFloat( "z", 0 ) );
                                dot.myIsVisibleInEditor = x.getBool( "isVisibleInEditor", true );
                                dot.myIsLockMovingInEditor = x.getBool( "lockMovingInEditor", false );
                                dot.myAngle = x.getInt( "angle", 270 );
                                dot.myIsLocalDot = x.getBool( "localDot", false );

                                if( dot.myIsLocalDot )
                                {
                                    registerLocalDot( dot );
                                }
                                else
                                {
                                    registerDot( dot );
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty input is logged and yields the empty Guid; unparsable input also yields
        /// it, because TryParse sets the out value to Guid.Empty on failure. Callers reject it by
        /// comparing with default.
        /// </summary>
        public static Guid ParseDotId(string str)
        {
            Guid id = new Guid();
            if( !string.IsNullOrEmpty( str ) )
            {
                Guid.TryParse( str, out id );
            }
            else
            {
                GameContext.GetLogger( LogLevel.error )?.Log( "red", "attempt to unserialize dow with invalid id: " + str );    
            }
            return id;
        }
        
        /// <summary>
        /// Adds the dot to the flat list, the id map and its owner's list, creating the owner's
        /// list on that owner's first dot.
        /// </summary>
        static void registerDot( Dot dot )
        {
            myGlobalDots.add( dot );
            myGlobalDotsById.Put( dot.myId, dot );

            ItemList<Dot> ownerDots = myGlobalDotsByOwner[dot.myOwner];
            if( ownerDots == null )
            {
                ownerDots = new ItemList<Dot>( 8 );
                myGlobalDotsByOwner.Put( dot.myOwner, ownerDots );
            }
            ownerDots.add( dot );
        }

        static void registerLocalDot( Dot dot )
        {
            myLocalDotsById.Put( dot.myId, dot );
        }

        /// <summary>
        /// The localDot, deleted and isVisibleInEditor keys are written only when they differ from
        /// LoadConfig's defaults, while lockMovingInEditor is always written.
        /// </summary>
        public static void SaveDot(Dot dot, bool isDeleted)
        {
            JsonSerializer y = new JsonSerializer();
            y.add( "id", dot.myId );
            y.add( "data", dot.myData.String );
            y.add( "owner", dot.myOwner.String );
            y.add( "lockMovingInEditor", dot.myIsLockMovingInEditor );
            if( dot.myIsLocalDot )
                y.add( "localDot", true );

            if( isDeleted )
                y.add( "deleted", true );

            if( !dot.myIsVisibleInEditor )
                y.add( "isVisibleInEditor", false );

            // For a registered dot, position and angle come from the global copy, so edits to a
            // component's instance are not written here; serialize stores such edits instead.
            if( IsRegistered( dot ) )
            {
                Dot origDot = GetGlobalDotById( dot.myId );

                y.add( "x", origDot.myPosition.x );
                y.add( "y", origDot.myPosition.y );
                y.add( "z", origDot.myPosition.z );
                y.add( "angle", origDot.myAngle );
            }
            else
            {
                y.add( "x", dot.myPosition.x );
                y.add( "y", dot.myPosition.y );
                y.add( "z", dot.myPosition.z );
                y.add( "angle", dot.myAngle );
            }
            
            // Each save overwrites the dot's own file and then rebuilds the whole registry from
            // the directory listing.
            var s = new TextFileWriter( dotsPath + dot.myId + ".txt", System.Text.Encoding.UTF8 );
            s.WriteAll( y.serialize() );
            
            SaveDotsRegistry();
        }

        public static void SaveDotTypes()
        {
            // Writes the same "dotTypes"/"type" shape that LoadConfig reads.
            JsonSerializer s = new JsonSerializer();
            JsonSerializer.Array jsonSerializerArray = s.addArray( "dotTypes" );

            foreach( Str dotType in DOT_TYPES )
            {
                JsonSerializer x = jsonSerializerArray.addItem();
                x.add( "type", dotType.String );
            }

            var writer = new TextFileWriter( "Assets/Resources/Common/Config/dotsConfig.txt", System.Text.Encoding.UTF8 );
            writer.WriteAll( s.serialize() );
        }

        public static bool IsModified(Dot dot)
        {
            Dot origDot = GetGlobalDotById( dot.myId );
            // A dot without a global original is never reported as modified. Unity's Vector3
            // equality treats nearly equal positions as equal, so tiny drifts do not count.
            return origDot != null && ( dot.myPosition != origDot.myPosition || dot.myAngle != origDot.myAngle );
        }
        
        public static bool IsRegistered(Dot dot)
        {
            return GetGlobalDotById( dot.myId ) != null;
        }

        public static Dot GetGlobalDotById( Guid dotId )
        {
            return myGlobalDotsById[dotId];
        }
        
        public static Dot GetLocalDotById( Guid dotId )
        {
            return myLocalDotsById[dotId];
        }

        /// <summary>
        /// A clone with the local flag cleared is registered and saved, not the caller's dot
        /// itself.
        /// </summary>
        public static void PublishDot( Dot dot )
        {
            Dot clone = dot.clone();
            clone.myIsLocalDot = false;
            
            registerDot( clone );
            SaveDot( clone, false );
        }

        /// <summary>
        /// Same as PublishDot, but the clone goes into the local map only, which LoadConfig also
        /// fills from files with localDot set.
        /// </summary>
        public static void PublishLocalDot( Dot dot )
        {
            Dot clone = dot.clone();
            clone.myIsLocalDot = true;
            
            registerLocalDot( clone );
            SaveDot( clone, false );
        }

        /// <summary>
        /// The per-owner list and the global list are both matched by id. Both loops run
        /// backwards so removeAt does not skip the next item.
        /// </summary>
        public static void UnregisterDot( Dot dot )
        {
            // Removing the id entry first makes IsRegistered false, so the SaveDot below writes
            // the removed instance's own position instead of looking up a global copy.
            myGlobalDotsById.Remove( dot.myId );

            ItemList<Dot> ownerDots = myGlobalDotsByOwner[dot.myOwner];
            if( ownerDots != null )
            {
                for(int i = ownerDots.size()-1; i >= 0; --i )
                {
                    if( ownerDots.getItem( i ).myId == dot.myId )
                    {
                        ownerDots.removeAt( i );
                    }
                }
            }

            for( int i = myGlobalDots.size() -1; i >= 0; --i )
            {
                if( dot.myId == myGlobalDots.getItem( i ).myId )
                {
                    // Each matching global entry is rewritten with the deleted flag, which
                    // LoadConfig then skips; every such save also rebuilds the registry file.
                    SaveDot( myGlobalDots.removeAt( i ), true );
                }
            }
        }

        public static void UnregisterLocalDot( Dot dot )
        {
            // The map entry is removed in every case, but only a dot flagged local has its file
            // rewritten as deleted.
            myLocalDotsById.Remove( dot.myId );

            if( dot.myIsLocalDot )
            {
                SaveDot( dot, true );
            }
        }

        /// <summary>
        /// In the unserialized entity's component, every dot whose data is the given Str is
        /// replaced by the serialized entity's matching dots. The comparisons cast to object and so
        /// match by reference. The appended dots are the same objects, so both components then hold
        /// them.
        /// </summary>
        public static void RemoveDotsByData( Entity serializedFrames, Entity unserializedFrames, Str dotData)
        {
            if( !Str.isNullOrEmpty( dotData ) )
            {
                // remove all serialized info about the dot
                DotsComponent unserilizedDotsComponent = unserializedFrames.getComponentByIndex<DotsComponent>( index );
                ItemList<Dot> unserializedDots = unserilizedDotsComponent.myDots;
                for( int i = unserializedDots.size() - 1; i >= 0; --i )
                {
                    if( (object)unserializedDots.getItem( i ).myData == dotData )
                    {
                        unserializedDots.removeAt( i );
                    }
                }

                // copy actual info about dot (with theirr real position)
                DotsComponent serializedDotsComponent = serializedFrames.getComponentByIndex<DotsComponent>( index );
                ItemList<Dot> serializedDots = serializedDotsComponent.myDots;

                for( int i = 0; i < serializedDots.size(); ++i )
                {
                    Dot dot = serializedDots.getItem( i );
                    if( (object)dot.myData == dotData )
                    {
                        unserializedDots.add( dot );
                    }
                }
            }
        }

        /// <summary>
        /// The first pass looks for an exact data match. If none is found and the owning entity has
        /// a MeshAnimatorComponent, a second pass tries the data with the animator's camera index
        /// appended, so "hand" with camera 2 becomes "hand.2". Dots at their default position are
        /// ignored in both passes.
        /// </summary>
        public Dot FindDotByData(Str data)
        {
            EntityList<Dot> dots = GetDots();

            for( int i = 0; i < dots.size(); ++i )
            {
                Dot dot = dots.getItem( i );

                if( (object)dot.myData == data && !dot.isDefaultPosition )
                {
                    return dot;
                }
            }

            MeshAnimatorComponent meshAnimatorComponent = GetOwner().getComponentByIndex<MeshAnimatorComponent>( MeshAnimatorComponent.index );
            if(meshAnimatorComponent != null )
            {
                Str cameraSuffixData = Str.create( StringUtils.createString( data.String, ".", meshAnimatorComponent.GetMeshAnimator().getCameraIndex().ToString() ) );
                
                for( int i = 0; i < dots.size(); ++i )
                {
                    Dot dot = dots.getItem( i );

                    if( (object)dot.myData == cameraSuffixData && !dot.isDefaultPosition )
                    {
                        return dot;
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Returns null for null or empty data and when the entity has no DotsComponent.
        /// </summary>
        public static Dot FindDot( Entity unserializedFrames, Str dotData )
        {
            if( !Str.isNullOrEmpty( dotData ) )
            {
                DotsComponent unserilizedDotsComponent = unserializedFrames.getComponentByIndex<DotsComponent>( index );
                if( unserilizedDotsComponent != null )
                    return unserilizedDotsComponent.FindDotByData( dotData );
            }

            return null;
        }

        /// <summary>
        /// Adds the dot's z, truncated toward zero, to the layout's layer: layer 5 with z 2.7 gives
        /// 7, and with z -1.5 gives 4. A null dot or a z of 0 gives the layer alone.
        /// </summary>
        public static int ComputeSortOrder(EntityTransform hudLayoutsComponent, Dot dot)
        {
            if( dot != null && !( dot.myPosition.z == 0 ) )
                return hudLayoutsComponent.GetLayer() + (int)dot.myPosition.z;
            
            return hudLayoutsComponent.GetLayer();
        }

        /// <summary>
        /// Appends to the target without clearing it and skips dots at their default position.
        /// </summary>
        public void CollectDotsByData(Str dataStr, ItemList<Dot> dots)
        {
            EntityList<Dot> mydots = GetDots();
            for( int i = 0; i < mydots.size(); ++i )
            {
                Dot dot = mydots.getItem( i );

                if( (object)dot.myData == dataStr && !dot.isDefaultPosition )
                {
                    dots.add( dot );
                }
            }
        }

        /// <summary>
        /// Same filter as CollectDotsByData, but for a List target.
        /// </summary>
        public void CollectDotsByDataList(Str dataStr, List<Dot> dots)
        {
            EntityList<Dot> mydots = GetDots();
            for( int i = 0; i < mydots.size(); ++i )
            {
                Dot dot = mydots.getItem( i );

                if( (object)dot.myData == dataStr && !dot.isDefaultPosition )
                {
                    dots.Add( dot );
                }
            }
        }

        /// <summary>
        /// Uses dataStr as an owner key into the global registry and appends a clone of each of
        /// that owner's dots to this component.
        /// </summary>
        public void CloneDotsByData(Str dataStr)
        {
            EntityList<Dot> dots = GetDotsByOwner( dataStr );
            if( dots != null )
            {
                for( int i = 0; i < dots.size(); ++i )
                {
                    Dot dot = dots.getItem( i );

                    RemoveDot( dot.clone() );
                }
            }
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize( serializer );

            // Only dots absent from the global registry, or moved or turned relative to it, are
            // written. The "dots" array is created on the first such dot, so nothing is added when
            // none qualify. Owner and lock flag are not stored.
            if( GetDots().size() > 0 )
            {
                JsonSerializer.Array arr = null;
                
                for(int i=0; i<GetDots().size(); i++)
                {
                    Dot dot = GetDots().getItem(i);
                
                    if( !IsRegistered( dot ) || IsModified( dot ) )
                    {
                        if( arr == null )
                        {
                            arr = serializer.addArray( "dots" );
                        }
                    
                        JsonSerializer s = arr.addItem();

                        s.add( "id", dot.myId );
                        s.add( "data", dot.myData.String );
                        s.add( "x", dot.myPosition.x );
                        s.add( "y", dot.myPosition.y );
                        s.add( "z", dot.myPosition.z );
                        s.add( "angle", dot.myAngle );
                        if( !dot.myIsVisibleInEditor )
                        {
                            s.add( "isVisibleInEditor", dot.myIsVisibleInEditor );
                        }
                        if( dot.myIsLocalDot )
                        {
                            s.add( "localDot", true );
                        }
                    }
                }
            }
        }

        public override void unSerialize(JsonSerializer preferences)
        {
            base.unSerialize( preferences );

            // The entity's "name" becomes the owner of any local dot attached below.
            Str myName = preferences.getStr( "name" );

            JsonSerializer.Array dotsJson = preferences.getJsonSerializerArray( "dots" );
            if( dotsJson != null )
            {
                for(int i=0; i<dotsJson.size(); i++)
                {
                    JsonSerializer dotJson = dotsJson.getItem(i);
                
                    Guid dotId = ParseDotId( dotJson.getString( "id", "" ) );
                    if( dotId != default )
                    {
                        // Ids are resolved first against this component's list, then against the
                        // local registry; a local hit takes its data, owner and visibility from
                        // the entry and is appended to this component.
                        Dot dot = FindDotById( dotId );
                        if( dot == null )
                        {
                            dot = GetLocalDotById( dotId );
                            if( dot != null )
                            {
                                dot.myData = dotJson.getStr( "data" );
                                dot.myOwner = myName;
                                dot.myIsVisibleInEditor = dotJson.getBool( "isVisibleInEditor", true );
                                RemoveDot(dot);
                            }
                        }
                        
                        if( dot == null )
                        {
                            GameContext.GetLogger( LogLevel.error )?.Log( "red", "Found dot with unknown id: " + dotId );
                        }
                        else
                        {
                            // Position and angle from the entry override what the dot had,
                            // whichever lookup found it.
                            float x = dotJson.getFloat( "x", 0 );
                            float y = dotJson.getFloat( "y", 0 );
                            float z = dotJson.getFloat( "z", 0 );
                            dot.myPosition = new Vector3( x, y, z );
                            dot.myAngle = dotJson.getInt( "angle", 270 );
                        }
                    }
                }
            }
        }

        public static bool HasDot( Entity frames, Str dotData)
        {
            return FindDot( frames, dotData ) != null;
        }
        
        /// <summary>
        /// Returns Vector3.zero when the entity has no EntityTransform, and the layout's own
        /// position when no dot matches, which includes null or empty data.
        /// </summary>
        public static Vector3 GetDotPosition(Entity frames, Str dotData = null)
        {
            Dot dot = FindDot( frames, dotData );

            EntityTransform layout = frames.getComponentByIndex<EntityTransform>( EntityTransform.index );
            if( layout == null )
                return Vector3.zero;

                
            if( dot != null )
            {
                return ComputeWorldPosition( frames, dot, layout );
            }

            return layout.GetPosition();
        }

        public static Vector3 ComputeWorldPosition( Entity frames, Dot dot, EntityTransform layout = null, bool shouldSkipUiScale = false )
        {
            if( layout == null )
                layout = frames.getComponentByIndex<EntityTransform>( EntityTransform.index );
            
            if( dot != null )
            {
                float xScale = layout.GetScaleX();
                float yScale = layout.GetScaleY();
                // With shouldSkipUiScale, negative (mirrored) scales are made positive so the dot
                // offset is not flipped.
                if( xScale < 0 && shouldSkipUiScale )
                {
                    xScale = -xScale;
                }

                if( yScale < 0 && shouldSkipUiScale )
                {
                    yScale = -yScale;
                }
                
                // Scales the dot offset by the layout scale around the layout origin; z is the sum
                // of both z values minus 0.001.
                Vector3 pos = new Vector3( layout.GetX() + xScale * dot.myPosition.x, layout.GetY() + yScale * dot.myPosition.y, layout.GetZ() +  dot.myPosition.z - 0.001f );
                
                float angle =  layout.GetXYAngle() * Mathf.Deg2Rad;
 
                float cosa = Mathf.Cos( angle );
                float sina = Mathf.Sin( angle );

                // Rotates the offset (dx, dy) counter-clockwise about the layout's X, Y: x2 = X +
                // dx·cos − dy·sin, y2 = Y + dx·sin + dy·cos. Example: layout (10, 20), scale 2,
                // angle 90 and dot (1, 0) give pos (12, 20), dx 2, dy 0, hence (10, 22).
                float x2 = layout.GetX() + ( pos.x - layout.GetX() ) * cosa + ( layout.GetY() - pos.y ) * sina;
                float y2 = layout.GetY() + ( pos.x - layout.GetX() ) * sina + ( pos.y - layout.GetY() ) * cosa;

                return new Vector3( x2, y2, pos.z );
            }

            return layout.GetPosition();
        }

        /// <summary>
        /// Prefers the small selector dot and looks for the big one only when the small one is
        /// missing.
        /// </summary>
        public static Dot FindSelectorDot( Entity frame )
        {
            Dot dot = FindDot( frame, SystemStrings.str_smallSelector );
            if( dot == null )
            {
                dot = FindDot( frame, SystemStrings.str_bigSelector );
            }

            return dot;
        }
        
        /// <summary>
        /// Rebuilds the registry from every .txt under the dots directory, subfolders included,
        /// listing each as "Config/dots/" plus its file name without extension. Dots saved as
        /// deleted keep their files and stay listed; LoadConfig filters them by the deleted flag.
        /// The copy under Assets/Resources is deleted and the new one is written under
        /// Assets/DontCommit.
        /// </summary>
        public static void SaveDotsRegistry()
        {
            JsonSerializer serializer = new JsonSerializer();
            JsonSerializer.Array dotsJsons = serializer.addArray( "allDots" );

            string file_path = "Assets/Resources/Common/Config/do_not_commit_me_dotsConfig.txt";
            if( File.Exists( file_path ) )
                File.Delete( file_path );
            
            string full_cycle_build_file_path = "Assets/DontCommit/Resources/Common/Config/do_not_commit_me_dotsConfig.txt";
            
            string dirPath = "Assets/Resources/Common/Config/dots/";
            if( Directory.Exists( dirPath ) )
            {
                string[] files = Directory.GetFiles( dirPath, "*.txt", SearchOption.AllDirectories );

                for( int i = 0; i < files.Length; ++i )
                {
                    dotsJsons.addItem().add( "path", "Config/dots/" + PathUtils.GetFileNameWithoutExtension( files[ i ] ) );
                }
            }

            var writer = new TextFileWriter( full_cycle_build_file_path, System.Text.Encoding.UTF8 );
            writer.WriteAll( serializer.serialize() );
        }
    }
}
