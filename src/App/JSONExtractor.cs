/*
 * Builds an animation-atlas JSON tree in memory and writes it to a file, and also runs a bot that
 * plays levels automatically. AtlasDocument owns the root JsonSerializer. AnimationObject,
 * AnimationSequence, PartDefinition, FrameEntry and SpriteFrame each own a child serializer node,
 * which is attached to a parent array through AddObject, AddSequence, AddPart, AddFrame or
 * AddKeyFrame. Their setters write each value into that node as soon as it is set, and optional
 * arrays are created only on first access. LevelBot is toggled by Tick: it either clicks scene
 * objects on the current level or steps through levels with a small state machine of load, start
 * and finish states.
 */
using System.Collections.Generic;
using ni.serialization;
using ni.utils.str;
using System.Text;
using Animation2;
using Collections;
using Components;
using Events;
using Spots;
using Array = ni.serialization.JsonSerializer.Array;

namespace App
{
	/// <summary>
	/// Root of one atlas document. Callers add objects and fill Animations, then call Save, which
	/// serializes whatever the tree holds at that moment.
	/// </summary>
	public class AtlasDocument
	{
		/// <summary>
		/// Root node. The constructor writes atlas, ver and format here, and the objects and
		/// animations arrays are added under it once they are created.
		/// </summary>
		readonly JsonSerializer mySerializer;
		Array myObjects = null;
		
		readonly Str myAtlasName;
		
		Array myAnimations = null;

		/// <summary>
		/// The version is always written as "1.0", and format is stored as the enum's name through
		/// ToString.
		/// </summary>
		public AtlasDocument( Str atlasName, string atlas, ni.leveleditor.AnimatorType format )
		{
			myAtlasName=atlasName;
			mySerializer=new JsonSerializer();
			mySerializer.add( "atlas", atlas );
			mySerializer.add( "ver", "1.0" );
			mySerializer.add( "format", format.ToString() );
		}

		public Str AtlasName
		{
			get { return myAtlasName; }
		}

		/// <summary>
		/// Attaches the object's serializer node to the objects array, creating that array on the
		/// first call.
		/// </summary>
		public void AddObject( AnimationObject animationObject )
		{
			Objects.addItem( animationObject.Serializer );
		}

		/// <summary>
		/// With indent, the pretty serializer output is written as is. Otherwise the compact output
		/// also has every \n and \r removed, so the file holds one line. Both paths write UTF-8.
		/// </summary>
		public void Save( string path, bool indent = false )
		{
			TextFileWriter writer = new TextFileWriter( path, Encoding.UTF8 );
			if( indent == true )
			{
				writer.WriteAll( mySerializer.serialize() );					
			} else {
				writer.WriteAll( mySerializer.serializeWithoutIndent().Replace( "\n", string.Empty ).Replace( "\r", string.Empty ) );				
			}
		}		

		/// <summary>
		/// The objects key is added to the root only on first use, so a document that never
		/// receives an object has no objects array.
		/// </summary>
		Array Objects
		{
			get
			{
				if( myObjects == null )
				{
					myObjects = mySerializer.addArray( "objects" );
				}
				return myObjects;
			}
		}

		/// <summary>
		/// Created lazily like Objects, under the animations key. It is public so that callers fill
		/// the array directly.
		/// </summary>
		public Array Animations
		{
			get
			{
				if( myAnimations == null )
				{
					myAnimations = mySerializer.addArray( "animations" );
				}
				return myAnimations;
			}
		}		        
	}

	/// <summary>
	/// Builds one object node with its name, category, optional composite flag, sequences array and
	/// a lazily created parts array. It also keeps the AnimationSequence wrappers in a list so they
	/// can be looked up by name.
	/// </summary>
	public class AnimationObject
	{

		/// <summary>
		/// NAMES is static and shared by every AnimationObject, so it keeps names from earlier
		/// objects until this is called.
		/// </summary>
		public static void ClearNames()
		{
			NAMES.Clear();
		}
		
		readonly JsonSerializer mySerializer;
		readonly Array mySequences;
		Array myParts = null;
		Str myName;
		string myCategory;
		/// <summary>
		/// Wrappers kept in the order they were added, alongside the JSON sequences array.
		/// FindSequence, HasSequence and AddAnimation read this list rather than the JSON.
		/// </summary>
		readonly List<AnimationSequence> mySequenceSerializers;
		bool mySuppressCheckDuplication;
		AnimatorExporter.SequenceSet myBuilder;

		/// <summary>
		/// Name registry used by the Name setter and shared by all instances.
		/// </summary>
		static readonly HashSet<Str> NAMES = new HashSet<Str>();

		/// <summary>
		/// Name and Category go through their setters, so the duplicate-name check and the name and
		/// t keys are handled here. The composite key is written only when composite is true.
		/// </summary>
		public AnimationObject( Str name, string category, bool composite, bool suppressCheckDuplication )
		{
			
			mySuppressCheckDuplication = suppressCheckDuplication;
			mySerializer=new JsonSerializer();
			mySequenceSerializers=new List<AnimationSequence>();

			Name = name;
			Category = category;
			
			if( composite == true )
			{
				mySerializer.add( "composite", true );
			}
			mySequences=mySerializer.addArray( "sequences" );
		}

		public bool IsEnabled
		{
			get { return myEnabled; }
			set { myEnabled = value; }
		}
		
		bool myEnabled;

		/// <summary>
		/// When mySuppressCheckDuplication is true, a name already in NAMES is logged at debug
		/// level as a duplicate, and a new name is recorded. When it is false, NAMES is neither
		/// read nor changed. The name key is written on every set in both cases.
		/// </summary>
		public Str Name
		{
			get
			{
				return myName;
			}
			set
			{
				myName = value;
				if( mySuppressCheckDuplication == true )
				{
					if( NAMES.Contains( myName ) == true )
					{
						GameContext.GetLogger( LogLevel.debug )?.Log( "red", "duplicate name: " +  myName );
					} else {
						NAMES.Add( myName );
					}
				}
				
				mySerializer.add( "name", myName );
			}
		}

		/// <summary>
		/// Stored in the node under the short key t.
		/// </summary>
		public string Category
		{
			get
			{
				return myCategory;
			}
			set
			{
				myCategory = value;
				mySerializer.add( "t", myCategory );
			}
		}

		public AnimatorExporter.SequenceSet Builder
		{
			get { return myBuilder; }
			set { myBuilder = value; }
		}
		
		/// <summary>
		/// Searches in two passes. Any exact full-name match wins; only if none exists is the first
		/// sequence whose part before '/' equals name returned. With idle/0 and idle/1, "idle/1"
		/// returns the second and "idle" returns the first. No match returns null.
		/// </summary>
		public AnimationSequence FindSequence( string name )
		{
			for( int i = 0; i < mySequenceSerializers.Count; i++ )
			{
			    AnimationSequence sequence = mySequenceSerializers[ i ];
				if( name == sequence.Name )
			    {
			        return sequence;
			    }
			}
			
			for( int i = 0; i < mySequenceSerializers.Count; i++ )
			{
			    AnimationSequence sequence = mySequenceSerializers[ i ];
			    if( name == sequence.BaseName )
			    {
			    	 return sequence;
			    }
			}

			return null;
		}
		
		/// <summary>
		/// Adds a copy of an existing sequence's frames under this sequence's base name and index.
		/// The camera is CopyCamera, or the sequence's own index when CopyCamera is -1.
		/// </summary>
		public void AddAnimation( string sourceName, AnimationSequence sequence )
		{
			int index = sequence.Index;
			int camera = sequence.CopyCamera;
			if( camera == -1 )
			{
				camera = sequence.Index;
			}

			// Tries sourceName/camera first, then sourceName alone. For sourceName walk and a
			// sequence run/3 with CopyCamera -1, walk/3 is tried, then walk, which FindSequence's
			// base-name pass matches to the first walk/ sequence.
			AnimationSequence source = FindSequence( sourceName + "/" + camera );
			if( source == null )
			{
				source = FindSequence( sourceName );
			}
			
			// The copy keeps this sequence's name but takes fps from the source. One of the two
			// lookups is expected to find a sequence, because source is read without a check.
			string name = sequence.BaseName + "/" + index;
			int fps = source.Fps;
			AnimatorExporter.SequenceSet set = new AnimatorExporter.SequenceSet( this, name );
			// The set is pointed at this object's sequences array before AddSequence returns the
			// node the frames are written into.
			set.SetSequence( SequenceArray, 0, null );
			JsonSerializer target = set.AddSequence( sequence.Index, name, fps );
			target.add( "name", name );
			target.add( "fps", fps );
			Array sourceFrames = source.Frames;		
			Array targetFrames = target.addArray( "frames" );
			// Only the pivot, size, rotation, texture and crop keys are copied; SpriteFrame's sx,
			// sy, sw and sh are not. Rotation is read as an int and the rest as floats.
			for( int i = 0; i < sourceFrames.size(); i++ )
			{
				JsonSerializer sourceFrame = sourceFrames.getItem( i );
				JsonSerializer targetFrame = targetFrames.addItem();
				targetFrame.add( "px", sourceFrame.getFloat( "px" ) );
				targetFrame.add( "py", sourceFrame.getFloat( "py" ) );
				targetFrame.add( "w", sourceFrame.getFloat( "w" ) );
				targetFrame.add( "h", sourceFrame.getFloat( "h" ) );
				targetFrame.add( "r", sourceFrame.getInt( "r" ) );
				targetFrame.add( "u", sourceFrame.getFloat( "u" ) );
				targetFrame.add( "v", sourceFrame.getFloat( "v" ) );						
				targetFrame.add( "cu", sourceFrame.getFloat( "cu" ) );
				targetFrame.add( "cv", sourceFrame.getFloat( "cv" ) );
			}
		}		

		/// <summary>
		/// Keeps the JSON sequences array and the wrapper list in step, so lookups by name see
		/// every sequence added here.
		/// </summary>
		public void AddSequence( AnimationSequence sequence )
		{
			SequenceArray.addItem( sequence.Serializer );
			mySequenceSerializers.Add( sequence );
		}

		public void AddPart( PartDefinition part )
		{
			Parts.addItem( part.Serializer );
		}

		public JsonSerializer Serializer
		{
			get { return mySerializer; }
		}

		public List<AnimationSequence> Sequences
		{
			get { return mySequenceSerializers; }
		}

		/// <summary>
		/// Checks only the first count wrappers, bounded by the list size, and compares base names.
		/// A count of 0 or less returns false.
		/// </summary>
		public bool HasSequence( string baseName, int count )
		{
			List<AnimationSequence> sequences = Sequences;
			for( int i = 0; i < count && i < sequences.Count; i++ )
			{
			    AnimationSequence sequence = sequences[ i ];
			    if( sequence.BaseName == baseName )
			    {
			       return true;
			    }
			}
			return false;
		}

		public Array SequenceArray
		{
			get { return mySequences; }
		}

		/// <summary>
		/// Added lazily under parts, like the other optional arrays.
		/// </summary>
		public Array Parts
		{
			get
			{
				if( myParts == null )
				{
					myParts = mySerializer.addArray( "parts");
				}
				return  myParts;
			}
		}
	}

	/// <summary>
	/// Wraps one sequence node whose name has the form base/index. The flags, fps and CopyCamera
	/// are kept both in fields and in node keys.
	/// </summary>
	public class AnimationSequence
	{
		readonly AnimationObject myOwner;
		readonly JsonSerializer mySerializer;
		Array myFrames;
		Array myKeyFrames;
		bool myIsOriginalSequence = false;
		bool myIsFlippedSequence = false;
		/// <summary>
		/// Holds 30 until the constructor's fps argument is applied through the Fps setter.
		/// </summary>
		int myFPS = 30;
		int myCopyCamera = -1;
		bool myPaused;

		/// <summary>
		/// Fps goes through its setter so the fps key is written. The frames array is created here,
		/// unlike keyframes, which waits for first use.
		/// </summary>
		public AnimationSequence( AnimationObject owner, string name, int fps = 30 )
		{
			myOwner = owner;
			mySerializer = new JsonSerializer();
			mySerializer.add( "name", name );
			Fps = fps;
			myFrames = mySerializer.addArray( "frames" );
		}

		public bool IsPaused
		{
			get { return myPaused; }
			set { myPaused = value; }
		}

		public AnimationObject Owner
		{
			get { return myOwner; }
		}

		/// <summary>
		/// The key is present only while the value is true; setting false removes it instead of
		/// writing false. IsFlippedSequence works the same way.
		/// </summary>
		public bool IsOriginalSequence
		{
			get
			{
				return myIsOriginalSequence;
			}
			set
			{
				myIsOriginalSequence = value;
				if( myIsOriginalSequence == true )
				{
					mySerializer.add( "isOriginalSequence", myIsOriginalSequence );
				} else {
					mySerializer.remove( "isOriginalSequence" );
				}
			}
		}
		
		public bool IsFlippedSequence
		{
			get
			{
				return myIsFlippedSequence;
			}
			set
			{
				myIsFlippedSequence = value;
				if( myIsFlippedSequence == true )
				{
					mySerializer.add( "isFlippedSequence", myIsFlippedSequence );
				} else {
					mySerializer.remove( "isFlippedSequence" );
				}
			}
		}

		/// <summary>
		/// Read back from the node rather than from a field.
		/// </summary>
		public string Name
		{
			get { return mySerializer.getString( "name" ); }
		}

		/// <summary>
		/// Returns the part of the name before the first '/', or the whole name when there is none,
		/// so "idle/2" gives "idle".
		/// </summary>
		public string BaseName
		{
			get { return mySerializer.getString( "name" ).Split( '/' )[ 0 ]; }
		}

		public int Index
		{
			// Parses the part after the first '/', so "idle/2" gives 2. A name with no '/' throws
			// IndexOutOfRangeException, and a non-numeric part throws FormatException.
			get { return int.Parse( mySerializer.getString( "name" ).Split( '/' )[ 1 ] ); }
		}

		public int Fps
		{
			get
			{
				return myFPS;
			}
			set
			{
				myFPS = value;
				mySerializer.add( "fps", myFPS );
			}
		}

		public void SetCompositeFrameCount( int count )
		{
			mySerializer.add( "compositeFrameCount", count );
		}

		public int CompositeFrameCount()
		{
			return mySerializer.getInt( "compositeFrameCount" );
		}

		public JsonSerializer Serializer
		{
			get { return mySerializer; }
		}

		public Array Frames
		{
			get { return myFrames; }
		}

		public void AddFrame( SpriteFrame frame )
		{
			myFrames.addItem( frame.Serializer );
		}

		public void AddKeyFrame( FrameEntry keyFrame )
		{
			KeyFrames.addItem( keyFrame.Serializer );
		}

		/// <summary>
		/// The keyframes key appears only after the first keyframe is added or this property is
		/// first read.
		/// </summary>
		public Array KeyFrames
		{
			get
			{
				if( myKeyFrames == null )
				{
					myKeyFrames = mySerializer.addArray( "keyframes" );
				}
				return myKeyFrames;
			}
		}

		/// <summary>
		/// -1 means no camera override, and AddAnimation then uses the sequence's own index. The
		/// CopyCamera key is written only once this is set, so the default -1 is never in the node.
		/// </summary>
		public int CopyCamera
		{
			get
			{
				return myCopyCamera;
			}
			set
			{
				myCopyCamera = value;
				mySerializer.add( "CopyCamera", myCopyCamera );
			}
		}
	}

	/// <summary>
	/// partType is left out of the node when it is NONE; otherwise its enum name is stored.
	/// </summary>
	public class PartDefinition
	{
		readonly JsonSerializer mySerializer;

		public PartDefinition( string name, string partName, ni.game.based.PartTypeEnum partType )
		{
			mySerializer = new JsonSerializer();
			mySerializer.add( "partName", partName );
			if( partType != ni.game.based.PartTypeEnum.NONE )
			{
				mySerializer.add( "partType", partType.ToString() );	
			}
			mySerializer.add( "name", name );
		}

		public JsonSerializer Serializer
		{
			get { return mySerializer; }
		}
	}
	/// <summary>
	/// Keyframe node with frame, partName, sequence and camera written at construction. The
	/// commands and tweens arrays are added only on first access.
	/// </summary>
	public class FrameEntry
	{
		readonly JsonSerializer mySerializer;
		Array myCommands;
		Array myTweens;

		int myFrame;
		Str myPartName;
		Str mySequence;
		int myCamera;

		public FrameEntry( int frame, Str partName, Str sequence, int camera )
		{

			mySerializer = new JsonSerializer();
			myFrame = frame;
			myPartName = partName;
			mySequence = sequence;
			myCamera = camera;
			mySerializer.add( "frame", myFrame );
			mySerializer.add( "partName", myPartName );
			mySerializer.add( "sequence", mySequence );
			mySerializer.add( "camera", myCamera );
		}

		public Array Commands
		{
			get
			{
				if( myCommands == null )
				{
					myCommands = mySerializer.addArray( "commands" );
				}
				return myCommands;
			}
		}

		public Array Tweens
		{
			get
			{
				if( myTweens == null )
				{
					myTweens = mySerializer.addArray( "tweens" );
				}
				return myTweens;
			}
		}

		public JsonSerializer Serializer
		{
			get { return mySerializer; }
		}
	}

	/// <summary>
	/// The constructor writes every key with its default, so a frame whose setters are never called
	/// still has a full set. The defaults are pivot 0.5, 0.5; size 1 by 1; texture 0, 0; crop 1, 1;
	/// source rectangle 0, 0, 1 by 1; and rotation 0.
	/// </summary>
	public class SpriteFrame
	{
		readonly JsonSerializer mySerializer;
		float myPX = 0.5f;
		float myPY = 0.5f;
		float myU = .0f;
		float myV = .0f;
		float myW = 1f;
		float myH = 1f;
		float mySrcX = .0f;
		float mySrcY = .0f;
		float mySrcWidth = 1f;
		float mySrcHeight = 1f;
		float myCU = 1f;
		float myCV = 1f;
		int myRotation = 0;

		public SpriteFrame()
		{
			mySerializer = new JsonSerializer();
			mySerializer.add( "r", myRotation );
			mySerializer.add( "cu", myCU );
			mySerializer.add( "cv", myCV );
			mySerializer.add( "h", myH );
			mySerializer.add( "px", myPX );
			mySerializer.add( "py", myPY );
			mySerializer.add( "u", myU );
			mySerializer.add( "v", myV );
			mySerializer.add( "w", myW );
			mySerializer.add( "sw", mySrcWidth );
			mySerializer.add( "sh", mySrcHeight );
			mySerializer.add( "sx", mySrcX );
			mySerializer.add( "sy", mySrcY );
		}

		public JsonSerializer Serializer
		{
			get { return mySerializer; }
		}

		/// <summary>
		/// Each setter stores the field and writes the same value under the same short key, so the
		/// field and the node stay equal.
		/// </summary>
		public int Rotation
		{
			get
			{
				return myRotation;
			}
			set
			{
				myRotation = value;
				mySerializer.add( "r", myRotation );
			}
		}
		
		public float CropU
		{
			get
			{
				return myCU;
			}
			set
			{
				myCU = value;
				mySerializer.add( "cu", myCU );
			}
		}
		
		public float CropV
		{
			get
			{
				return myCV;
			}
			set
			{
				myCV = value;
				mySerializer.add( "cv", myCV );
			}
		}

		public float Height
		{
			get
			{
				return myH;
			}
			set
			{
				myH = value;
				mySerializer.add( "h", myH );
			}
		}

		public float PivotX
		{
			get
			{
				return myPX;
			}
			set
			{
				myPX = value;
				mySerializer.add( "px", myPX );
			}
		}

		public float PivotY
		{
			get
			{
				return myPY;
			}
			set
			{
				myPY = value;
				mySerializer.add( "py", myPY );
			}
		}

		public float TexCoordU
		{
			get
			{
				return myU;
			}
			set
			{
				myU = value;
				mySerializer.add( "u", myU );
			}
		}

		public float TexCoordV
		{
			get
			{
				return myV;
			}
			set
			{
				myV = value;
				mySerializer.add( "v", myV );
			}
		}

		public float Width
		{
			get
			{
				return myW;
			}
			set
			{
				myW = value;
				mySerializer.add( "w", myW );
			}
		}

		public float SourceWidth
		{
			get
			{
				return mySrcWidth;
			}
			set
			{
				mySrcWidth = value;
				mySerializer.add( "sw", mySrcWidth );
			}
		}

		public float SourceHeight
		{
			get
			{
				return mySrcHeight;
			}
			set
			{
				mySrcHeight = value;
				mySerializer.add( "sh", mySrcHeight );
			}
		}
		
		public float SourceX
		{
			get
			{
				return mySrcX;
			}
			set
			{
				mySrcX = value;
				mySerializer.add( "sx", mySrcX );
			}
		}

		public float SourceY
		{
			get
			{
				return mySrcY;
			}
			set
			{
				mySrcY = value;
				mySerializer.add( "sy", mySrcY );
			}
		}
	}

	/// <summary>
	/// Level bot. Tick toggles it. The click bot clicks objects on an already loaded level, while
	/// the full bot runs the BotState machine, which loads, starts and finishes levels in turn from
	/// level 1.
	/// </summary>
	public class LevelBot
	{

		/// <summary>
		/// If the full bot has started, this tick stops it. Otherwise, on a loaded level with a
		/// number above 0 it toggles the click bot, and anywhere else it starts the full bot.
		/// </summary>
		public void Tick()
		{
			if( myStarted == true )
			{
				StopFullBot();
				return;
			}
			
			ni.game.based.LevelObject levelObject = ni.game.based.LevelObject.getLevelObject();
			
			if( levelObject != null && levelObject.getLevelNum() > 0 )
			{
				if( myBotJob > 0 )
				{
					StopBot();
				} else {
					StartClickBot();
				}
			} else {
				StartFullBot();
			}
		}

		/// <summary>
		/// Casts a ray from the main camera through the screen point of position, with z set to
		/// 1000. It returns the first hit whose registered collider has a MeshAnimator as its
		/// listener. RaycastNonAlloc does not sort hits, so this is the first match in buffer
		/// order, not necessarily the nearest.
		/// </summary>
		static ni.animation.mesh.MeshAnimator FindMeshAnimatorAt( UnityEngine.Vector3 position )
		{
			int numHits = UnityEngine.Physics.RaycastNonAlloc( GameContext.MainCamera.ScreenPointToRay( GameContext.MainCamera.WorldToScreenPoint( new UnityEngine.Vector3( position.x, position.y, 1000 ) )) , myRaycastHits, float.PositiveInfinity );
			for( int i = 0; i < numHits; i++ )
			{
				ni.utils.colliders.BaseCollider collider = GameContext.windowManager.getRegisteredCollider( myRaycastHits[ i ].collider );
				if( collider != null )
				{
					ni.animation.mesh.MeshAnimator meshAnimator = collider.getListener() as ni.animation.mesh.MeshAnimator;
					if( meshAnimator != null )
					{
						return meshAnimator;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Shared result buffer: each cast sees at most 10 hits, and every call overwrites it.
		/// </summary>
		static readonly UnityEngine.RaycastHit[] myRaycastHits = new UnityEngine.RaycastHit[10];

		/// <summary>
		/// Started by the delayed job in StartLevelState. FinishLevelState reads it through Stop
		/// for its log and its 180 limit.
		/// </summary>
		readonly PerfTimer watcher = new PerfTimer( "Bot" );

		private static void LoadLevel( int level )
		{
			// Loads asynchronously, so the level is not ready on return; StartLevelState checks
			// for it on later ticks.
			GameContext.levelManager.loadLevelAsync( ni.core.BaseBootManager.getFilePathForLevel( level.ToString() ), 0, true, false );
		}

		private void StartFullBot()
		{
			GameContext.userProfile.SetHintCheckboxState( false );
			// UpdateState runs as the FullBotJob. Setting myStarted here is what makes the next
			// Tick stop the full bot.
			myFullBotJob = GameContext.jobProcessor.Schedule( 3000, UpdateState, "FullBotJob", true, 0, null);
			myStarted = true;
		}

		/// <summary>
		/// Cancels any running click job first, so that only one is scheduled, then schedules a
		/// gameplay job that clicks scene objects.
		/// </summary>
		private void StartClickBot()
		{
			// The job's lambda captures this counter, so it persists across runs. Features run
			// when it is 0; it then counts 1 to 10, and the increment past 10 sets it back to 0,
			// so features run on every eleventh run.
			int menuCounter = 0;
			if ( myBotJob > 0 )
			{
				 GameContext.gameplayProcessor.Cancel(myBotJob);
				 myBotJob = 0;
			}

			myBotJob = GameContext.gameplayProcessor.Schedule( 3000, ()=>
			{      
				// Entities that have a mesh animator, a blackboard and a descriptor, walked from
				// last to first.
				IIndexedCollection<Core.Entity> clickables = GameContext.entityEngine.getEntitiesFor( GameContext.entityEngine.allOf( new System.Type[]{ typeof( MeshAnimatorComponent ), typeof( BlackboardComponent ), typeof( GameObjectDescriptorComponent ) } ).build() );
				for( int i = clickables.GetCount()-1; i>= 0; --i )
				{
					Core.Entity entity = clickables.GetItem(i).getEntity();
					EntityTransform transform = entity.getComponent<EntityTransform>( EntityTransform.index );

					if( transform.IsDecor() )
					{
						continue;
					}
					
					ni.animation.mesh.MeshAnimator meshAnimator = null;
					
					MeshAnimatorComponent animatorComponent = entity.getComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index );
					if( animatorComponent.GetMeshAnimator() != null )
					{
						// The animator is kept only when a ray at its own position finds that same
						// animator first, so objects covered by another animator are not clicked.
						if( FindMeshAnimatorAt( animatorComponent.GetMeshAnimator().transform.position ) == animatorComponent.GetMeshAnimator() )
						{
							meshAnimator = animatorComponent.GetMeshAnimator();
						}
					}

					// On feature runs this fires for every non-decor entity, whether or not its
					// animator passed the ray test.
					if( menuCounter == 0 )
					{
						DoRandomFeature( entity );
					}

					if( meshAnimator != null )
					{
					   	// Collects the left-click bubble listeners of each animator that passed
					   	// the test into the shared list.
					   	PooledList<ValueCallback<ni.ui.IEvent>> delegates = meshAnimator.getBubbleListener( ni.ui.EventDispatcher._leftClickEvent );
						for( int j = 0; j < delegates.GetCount(); j++ )
						{
							myEventDelegates.Add( delegates.GetItem( j ) );
						}
					}   
				}

				if( ++menuCounter > 10 )
				{
				   menuCounter = 0;
				}

				// Calls every collected listener once, with a null event, in random order. Each
				// pass picks an index from randomNormal over the list size, calls that entry and
				// removes it, so the list is empty when the run ends.
				while( myEventDelegates.Count > 0)
				{
					int random = ni.utils.math.NIMathUtils.randomNormal( 0, myEventDelegates.Count );
					myEventDelegates[ random ]( null );
					myEventDelegates.RemoveAt( random );
				}

			},"123", true );
		}

		/// <summary>
		/// Runs one random menu feature on an entity that has no accepted-for-work or
		/// click-actions-disabled blackboard value, is not under construction and is bound to its
		/// descriptor's role.
		/// </summary>
		private static void DoRandomFeature( Core.Entity entity )
		{
			bool clickable = false;
			BlackboardComponent blackboard = entity.getComponent<BlackboardComponent>( BlackboardComponent.index );
			if( blackboard != null )
			{
			   clickable = ( blackboard.HasValue( ni.game.logic.SystemStrings.str_acceptedForWork) == false && blackboard.HasValue( ni.game.logic.SystemStrings.str_clickActionsDisabled) == false ) ;
			}
		
			if( clickable && !ni.utils.EntityUtils.isUnderConstruction( entity ) )
			{
				GameObjectDescriptorComponent descriptor = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index );
				if( descriptor != null && GameContext.gameObjectDescriptorManager.isEntityBindedToRole( descriptor.GetGameObjectDescriptor().getRole(), entity ) )
				{
					ni.game.logic.features.FeaturesMenuFeature menuFeature =  descriptor.GetGameObjectDescriptor().getFeature( ni.game.logic.SystemStrings.str_featuresMenu ) as ni.game.logic.features.FeaturesMenuFeature;
					if( menuFeature != null )
					{
						System.Collections.Generic.List<ni.game.logic.features.FeatureBase> validFeatures = menuFeature.getValidFeatures( entity );
						if( validFeatures != null && validFeatures.Count != 0 )
						{
							int index = ni.utils.math.NIMathUtils.randomNormal( 0, validFeatures.Count ) ;
							ni.game.logic.features.FeatureBase item = validFeatures[ index ];	
							
							// Demolish runs only when a roll from randomNormal(0, 100) is 10 or
							// less. A higher roll, such as 42, returns without running anything.
							if( item.getName().String == "demolish" )
							{
								if( ni.utils.math.NIMathUtils.randomNormal( 0, 100 ) > 10)
								{
									return;
								}
							}
						 
							// A work feature whose returned-to-base feature changes variables runs
							// only if some variable qualifies. With a change value below 5 the
							// logic variable must be under 5, otherwise under 100: a change of 3
							// runs at 2 but not at 7. If no variable qualifies, the method returns
							// and skips the general call below.
							ni.game.logic.features.ActorWorkFeature workFeature = item as ni.game.logic.features.ActorWorkFeature;
							if( workFeature != null )
							{
								ni.game.logic.features.FeatureBase returnedFeature = workFeature.getReturnedToBaseFeature();
								if( returnedFeature != null )
								{
									ni.game.logic.actions.ActionBase action =  returnedFeature.getActionByType( ni.game.logic.SystemStrings.str_changeVariables );
									if( action != null )
									{
										System.Collections.Generic.List<ni.utils.calc.CalcVar> changeVariables = ( (ni.game.logic.actions.ChangeVariablesAction)action ).myVariables;
										for( int i = 0; i < changeVariables.Count; i++ )
										{
											ni.utils.calc.CalcVar variable = changeVariables[ i ];
											int requiredLevel = 100;
											if( variable.getValue() < 5 )
											{
												requiredLevel = 5;
											}
											if( GameContext.logicManager.getVariable( variable.getName(), 0 ).getValue() < requiredLevel && item.canDoActions() )
											{
												item.doActions( entity );
												return;
											}
										}
										return;
									}
								}
							}
							// Reached by every feature that the variable check above did not
							// handle.
							if( item.canDoActions() )
							{
								item.doActions( entity );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Cancels the full-bot job if one is scheduled and clears myStarted, then stops the click
		/// bot too.
		/// </summary>
		private void StopFullBot()
		{
			if( myFullBotJob > 0 )
			{
				UnityEngine.Debug.LogError("stop full bot");
				GameContext.jobProcessor.Cancel( myFullBotJob );
				myFullBotJob = 0;
				myStarted = false;
			}
			StopBot();
		}

		/// <summary>
		/// While the full bot is running, stopping goes through StopFullBot so that both jobs end.
		/// Otherwise only the click job is cancelled.
		/// </summary>
		public void StopBot()
		{
			if( myStarted == true )
			{
				StopFullBot();
				return;
			}

			if( myBotJob > 0 )
			{
				GameContext.gameplayProcessor.Cancel( myBotJob );
				myBotJob = 0;
			}

		}

		/// <summary>
		/// Each run of the full-bot job advances the current state once. States move on by
		/// assigning bot.myState.
		/// </summary>
		void UpdateState()
		{
			myState.Update( this );
		}

		/// <summary>
		/// Each state's Update first calls TryClickAnyButton, and if a button was clicked it does
		/// nothing else that tick, so common popups are dismissed before any progress is made.
		/// </summary>
		private abstract class BotState
		{
			public abstract void Update( LevelBot bot );

			/// <summary>
			/// Finds the first control with this name anywhere in the tree and queues a click on
			/// it. Returns false when no such control exists.
			/// </summary>
			public bool TryClickButton( string name )
			{
				ni.ui.controls.ButtonControl button = ni.game.based.BaseObject.staticFindChildByNameDeep<ni.ui.controls.ButtonControl>( name );
				if( button != null )
				{
					button.createClickJob();
					return true;
				}

				return false;
			}

			/// <summary>
			/// Tries the named buttons in a fixed order and clicks at most one per call, so several
			/// open popups are dismissed one per tick.
			/// </summary>
			public bool TryClickAnyButton()
			{
				if( TryClickButton( "Action_button" ) == true )
				{
					return true;
				}
				if( TryClickButton( "SkipComicsButton" ) == true )
				{
					return true;
				}
				if( TryClickButton( "SkipButton" ) == true )
				{
					return true;
				}
				if( TryClickButton( "OkButton" ) == true )
				{
					return true;
				}
				// This game's dialog (RescueTeamDialogWindow) has its Next at this path under the window.
				ni.game.based.BaseObject dialog = ni.game.based.BaseObject.staticFindChildByNameDeep<ni.game.based.BaseObject>( "dialog.window" );
				ni.ui.controls.ButtonControl dialogNext = (ni.ui.controls.ButtonControl)dialog?.findChildByHierarchyPath( "confirmationWindow/buttons/acceptButton/button" );
				if( dialogNext != null )
				{
					dialogNext.createClickJob();
					return true;
				}
				return false;
			}
		}

		private class LoadLevelState : BotState
		{
			/// <summary>
			/// The counter belongs to each instance, and a new LoadLevelState is created on every
			/// entry, so each entry waits one idle tick before loading.
			/// </summary>
			int myCounter;
			public override void Update(LevelBot bot)
			{
				if( TryClickAnyButton() == true )
				{
					return;
				}

				if( myCounter == 0 )
				{
					myCounter++;
					return;
				}

				// The attempt count rises on each load of the same level. StartLevelState adds
				// resources on the fourth attempt, and FinishLevelState gives up after it.
				bot.myAttempt++;
				LoadLevel( bot.myCurrentLevel );
				// The next state looks for the loaded level's start button on later ticks.
				bot.myState = new StartLevelState();
			}
		}

		private class StartLevelState : BotState
		{
			public override void Update(LevelBot bot)
			{
				if( TryClickAnyButton() == true )
				{
					return;
				}

				ni.ui.controls.ButtonControl startButton = ni.game.based.BaseObject.staticFindChildByNameDeep<ni.ui.controls.ButtonControl>( "StartButton" );
				// A level of this game has no StartButton: it waits under its "ClickToStartText" for the
				// first click, which the click below gives.
				if( startButton != null || ni.game.based.BaseObject.staticFindChildByNameDeep<ni.game.based.BaseObject>( "ClickToStartText" ) != null )
				{
					startButton?.createClickJob();
					// The follow-up click, the click bot and the level timer start one delay after
					// the level is found ready to start, so timing begins with the level.
					GameContext.jobProcessor.Schedule( 1000, ()=>
					{
					
						GameContext.eventRouter.fireEvent<ni.ui.MouseClickEvent>( new ni.ui.MouseClickEvent( true ) );
						bot.StartClickBot();
						bot.watcher.Start();
						// The fourth attempt at a level gets resources through the cheat as play
						// begins.
						if( bot.myAttempt == 4 )
						{
							ni.leveleditor.CheatManager.cheatAddResources();
						}
					}, "click");
					// The state moves on right away, without waiting for the delayed job, so the
					// next tick already looks for the win popup's Finish.
					bot.myState = new FinishLevelState();
				}
			}
		}
		
		private class FinishLevelState : BotState
		{
			public override void Update( LevelBot bot )
			{
				if( TryClickAnyButton() == true )
				{
					return;
				}

				// This game's win popup (LevelWinPopup) has no NextButton: its Finish goes on.
				ni.game.based.BaseObject winScreen = ni.game.based.BaseObject.staticFindChildByNameDeep<ni.game.based.BaseObject>( "winScreen" );
				ni.ui.controls.ButtonControl nextButton = (ni.ui.controls.ButtonControl)winScreen?.findChildByHierarchyPath( "endItem/button" );

				if( nextButton != null )
				{
					// Logs the level number and the watcher time, clicks Finish, then fires one
					// more click from a job with no delay.
					UnityEngine.Debug.Log( "Уровень " + bot.myCurrentLevel + " пройден за " + bot.watcher.Stop() );
					nextButton.createClickJob();
					GameContext.jobProcessor.Schedule( 0, ()=>
					{
						GameContext.eventRouter.fireEvent<ni.ui.MouseClickEvent>( new ni.ui.MouseClickEvent( true ) );
					},"click");
					// A win resets the attempt count and moves to the next level, which a fresh
					// LoadLevelState loads.
					bot.myAttempt = 0;
					bot.myCurrentLevel++;
					bot.myState = new LoadLevelState();
				} else {
					// A level still without its win popup's Finish after more than 180 on the watcher counts
					// as a failed attempt. Below four attempts the same level is reloaded; on the
					// fourth the bot logs an error, resets the attempt count and skips to the next
					// level.
					if( bot.watcher.Stop() > 180 )
					{
						// Attempts count from 1 after the first load, so attempts 1 to 3 reload
						// the same level. The fourth, which also received the resource cheat,
						// moves on to the next level.
						if( bot.myAttempt < 4)
						{
							UnityEngine.Debug.LogWarning( "Уровень " + bot.myCurrentLevel + " прошло " + bot.watcher.Stop() + " попытка номер " + bot.myAttempt + " провалена" );
						} else {
							UnityEngine.Debug.LogError( "не получается пройти уровень " + bot.myCurrentLevel );
							bot.myAttempt = 0;
							bot.myCurrentLevel++;
						}

						bot.myState = new LoadLevelState();
					}
				}
			}
		}

		/// <summary>
		/// Reused by every run of the click job and emptied at the end of each run.
		/// </summary>
		readonly List<ValueCallback<ni.ui.IEvent>> myEventDelegates = new List<ValueCallback<ni.ui.IEvent>>();

		/// <summary>
		/// The bot begins by loading myCurrentLevel, which starts at 1.
		/// </summary>
		private BotState myState = new LoadLevelState();
		int myCurrentLevel = 1;
		bool myStarted ;
		int myAttempt;

		/// <summary>
		/// Static, so these job ids are shared by all LevelBot instances; 0 means no job is
		/// scheduled.
		/// </summary>
		static int myFullBotJob;
		static int myBotJob;
	}
}

namespace ni.leveleditor
{
	public class CheatManagerInitializer
	{
		/// <summary>
		/// Constructing this object is what runs CheatManager.init.
		/// </summary>
		public CheatManagerInitializer()
		{
			CheatManager.init();
		}
	}
}
