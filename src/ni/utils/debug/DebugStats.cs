/*
 * Draws an IMGUI debug overlay each frame with build, FPS, scale, error, tween, script, job,
 * geometry, memory, string and log counters, plus Prev/Next buttons that load the adjacent level.
 * Most values are read live from global services in OnGUI, but the job list and vertex and
 * triangle totals are static fields refreshed only by onFutureIntervalUpdated. Rows are static
 * Rects laid out once by getY, and OnGUI changes myTextColor between labels so each getStyle call
 * picks up the color set just before it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using App;
using Collections;
using ni.core;
using ni.utils.str;
using ni.manuscript;
using ni.utils.draw;
using ni.tween;
using ni.utils.log.ui;
using ni.utils.log;
using ni.utils.colliders;
using ni.utils.mesh;
using ni.utils.material;
using ni.game.based;
using ni.utils;
using ni.game.logic;

namespace ni.utils.debug
{
	public class DebugStats : MonoBehaviour
	{
		/// <summary>
		/// Row cursor for the static Rects; each getY call moves it down 20 pixels from 110, so the
		/// first row sits at y 130.
		/// </summary>
		private static int y = 110;

		private static int totalVertexes;
		private static int totalTriangles;

		private static readonly Rect myBuildVersionRect = new Rect( 0, 0, 200, 20 );

		/// <summary>
		/// Static initializers run in declaration order, so each getY call takes the next row:
		/// PrevRect 130, myFPSRect 150, myScaleRect 170 and so on down to ZoomInfoRect at 530;
		/// inserting or reordering a Rect shifts every row after it.
		/// </summary>
		private static readonly Rect PrevRect = new Rect( 0, getY(), 40, 15 );
		/// <summary>
		/// Shares Prev's row, just to its right, and takes no row of its own.
		/// </summary>
		private static readonly Rect NextRect = new Rect( PrevRect.width, PrevRect.y, 40, 15 );

		private static readonly Rect myFPSRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect myScaleRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect myErrorsRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect TweensRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect ScriptRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect LevelTimeRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect VertexRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect TrianglesRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect VideoMemoryRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect MeshCountRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect EntitiesCountRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect TotalMaterialCountRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect StrInfoRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect StrMaxInfoRect = new Rect( 0, getY(), 200, 20 );		
		private static readonly Rect GameplaySpeedRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect ResolutionRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect LogsRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect TutorialsRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect JobQueueRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect ZoomInfoRect = new Rect( 0, getY(), 200, 20 );

		/// <summary>
		/// The extra offsets place AsyncJobsRect at 560 and JobsRect at 590; the job-name list
		/// grows downward from JobsRect.
		/// </summary>
		private static readonly Rect AsyncJobsRect = new Rect( 0, getY() + 10, 200, 20 );
		private static readonly Rect JobsRect = new Rect( 0, getY() + 20, 200, 20 );

		private Texture2D backTexture;
		private Color myTextColor;

		private static int getY()
		{
			y += 20; return y;
		}

		/// <summary>
		/// The 1x1 translucent gray texture is made once and reused, but a new style is built per
		/// call so it carries the current myTextColor; set the color before calling.
		/// </summary>
		private GUIStyle getStyle()
		{
			if( backTexture == null )
			{
				backTexture = new Texture2D( 1, 1, TextureFormat.RGBAFloat, false );
				backTexture.SetPixel( 0, 0, new Color( 0.3f, 0.3f, 0.3f, 0.3f ) );
				backTexture.Apply();
			}

			GUIStyle myStyle = new GUIStyle();
			myStyle.fontSize = 12;
			myStyle.normal.textColor = myTextColor ;			
			myStyle.normal.background = backTexture;

			return myStyle;
		}

		/// <summary>
		/// Does nothing when no level object exists; otherwise asks LevelObject for the number
		/// after the current one and passes it as text to the boot manager.
		/// </summary>
		private static void openNextLevel()
		{
			LevelObject levelObject = LevelObject.getLevelObject();
			if( levelObject == null )return;
			int nextLevelNumber = LevelObject.getNextLevelNumber( levelObject.getLevelNum() );

			GameContext.GetBootManager().playLevel( string.Empty + nextLevelNumber);
		}

		private static void openPrevLevel()
		{
			LevelObject levelObject = LevelObject.getLevelObject();
			if( levelObject == null ) return;
			int prevLevelNumber = LevelObject.getPrevLevelNumber( levelObject.getLevelNum() );

			GameContext.GetBootManager().playLevel( string.Empty + prevLevelNumber);
		}

		private void OnGUI()
		{
			// Drawn before the FPS color is chosen, so it uses whatever color the previous frame
			// left.
			GUI.Label( myBuildVersionRect, "Build: " + GameContext.buildVersion, getStyle() );

			if (!GameContext.EditorMode && LevelManager.InLevel) {
				if (GUI.Button (PrevRect, "Prev")) {
					openPrevLevel ();
				}
				if (GUI.Button (NextRect, "Next")) {
					openNextLevel ();
				}
			}

			// FPS color thresholds: below 30 red, below 60 yellow, otherwise white, so 45 fps
			// shows yellow; the color carries over to later labels unless changed.
			if (BaseBootManager.Fps < 30)
				myTextColor = Color.red;
			else if (BaseBootManager.Fps < 60)
				myTextColor = Color.yellow;
			else
				myTextColor = Color.white;
			
			GUI.Label(myFPSRect, "FPS: " + BaseBootManager.Fps.ToString( "f2" ), getStyle() );


			LevelObject levelObject = LevelObject.getLevelObject();
			if (levelObject != null)
			{
				GUI.Label(myScaleRect, "Scale: " + levelObject.TransformDataComponent.GetScaleX().ToString("f2"), getStyle());
			}

			// Any recorded exception turns the error label and every label after it red; otherwise
			// the FPS color is kept.
			Color col = myTextColor;

			int errLen = GameContext.errorManager.getAllExceptions().Count;
			if (errLen > 0)
				myTextColor = Color.red;
			else
				myTextColor = col;

			GUI.Label(myErrorsRect, "Errors: " + errLen.ToString( ), getStyle() );

			GUI.Label(TweensRect, "Tweens: " + TweenEngine.getCount().ToString(), getStyle());

			GUI.Label( ScriptRect, "Scripts: " + ManuscriptEngine.getCount().ToString(), getStyle() );

			GUI.Label(JobsRect, "Jobs: " + GameContext.jobProcessor.GetPendingCount().ToString(), getStyle());
			GUI.Label(AsyncJobsRect, "AsyncJobsCount: " + GameContext.pathFinder.jobsCount().ToString(), getStyle() );
			GUI.Label(LevelTimeRect, "LevelTime: " + StringUtils.millisecondsToTimeString((int)GameContext.GetLevelTime()), getStyle());
			GUI.Label(VertexRect, "Vertexes: " + totalVertexes.ToString(), getStyle());
			GUI.Label(TrianglesRect, "Triangles: " + totalTriangles.ToString(), getStyle());
			GUI.Label(VideoMemoryRect, "Video Mem: " + SystemInfo.graphicsMemorySize.ToString(), getStyle());
			GUI.Label(MeshCountRect, "Meshes: " + MeshUtils.getMeshCount().ToString(), getStyle());
			GUI.Label(EntitiesCountRect, "Entities: " + GameContext.entityEngine.getEntities().GetCount().ToString(), getStyle());
			GUI.Label(TotalMaterialCountRect, "Materials: " + MaterialUtils.getMaterialsCount().ToString(), getStyle());

			GUI.Label( StrInfoRect, "Str total: " + Str.StrCount.ToString() + " Str symbols = " + Str.SymbolsCount.ToString(), getStyle() );
			GUI.Label( StrMaxInfoRect, "Str max length: " + Str.MaxStrLength.ToString(), getStyle() );
			GUI.Label( GameplaySpeedRect, "Gameplay speed: " + TimeManager.GetGameplayMultiplier().ToString(), getStyle() );
			GUI.Label( ResolutionRect, "Resolution: " + Screen.width.ToString() + "x" + Screen.height.ToString(), getStyle() );
			GUI.Label( LogsRect, "Logs: " + NILoggerAppWindow.collectedLogsCount(), getStyle() );

			GUI.Label( TutorialsRect, "Tutorial scripts: " + ( ManuscriptEngine.isEnabledScriptsForType( SystemStrings.str_tutorial ) ? "On" : "Off" ), getStyle() );

			// The lock list is static and reused, so it is cleared before NearestWorkerFinder
			// refills it.
			myJobsLocks.clear();
			NearestWorkerFinder.loadLockQueueInfo(myJobsLocks);
			Rect jobsLocksRect = JobQueueRect;
			// All lock names are appended with no separator into one string drawn in the single
			// JobQueueRect row.
			string jobs = "Jobs Locks: ";
			for (int i = 0; i < myJobsLocks.GetCount(); i++)
			{
				jobsLocksRect.y += 20;
				Str name = myJobsLocks.get( i );
				jobs += name.String;
			}
			GUI.Label(JobQueueRect, jobs, getStyle());

			if ( levelObject != null ) GUI.Label( ZoomInfoRect, "LevelObject zoom: " + levelObject.transform.localScale.x, getStyle());

			//draw jobs names
			Rect myRect = JobsRect;
			// myJobs is whatever onFutureIntervalUpdated last stored; each job gets a row 20
			// pixels below the previous, starting one row under JobsRect, and empty or null names
			// show as <noname>.
			for (int i = 0; i < myJobs.Count; i++)
			{
				myRect.y += 20;
				string jobName = myJobs[i].myJobName;
				if (string.IsNullOrEmpty(jobName))
				{
					jobName = "<noname>";
				}
				GUI.Label( myRect, "job: " + jobName, getStyle() );
			}			
		}

		private static ItemList<Str> myJobsLocks = new ItemList<Str>( 8 );

		private static List<Job> myJobs = new List<Job>();
		/// <summary>
		/// OnGUI only reads the cached job list and geometry totals, so the overlay shows values
		/// from the last time this ran.
		/// </summary>
		public void onFutureIntervalUpdated()
		{
			myJobs = GameContext.jobProcessor.GetJobs();
			updateGeometryInfo();
		}

		/// <summary>
		/// Sums vertex counts and triangle index counts of the shared mesh of each MeshFilter
		/// FindObjectsOfType returns; a mesh used by several filters counts once per filter.
		/// </summary>
		private void updateGeometryInfo()
		{
			totalVertexes = 0;
			totalTriangles = 0;
			UnityEngine.Object[] objects = UnityEngine.Object.FindObjectsOfType( typeof( MeshFilter ) );
			for( int i = 0; i < objects.Length; i++ ) 
			{
				MeshFilter meshFilter = ( MeshFilter )objects[ i ];
				Mesh sharedMesh = meshFilter.sharedMesh;
				totalVertexes += sharedMesh.vertexCount;
				totalTriangles += sharedMesh.triangles.Length;
			}

			// triangles holds three indices per triangle, so the total is divided once at the end:
			// meshes with 36 and 6 indices give 42 / 3 = 14.
			totalTriangles = totalTriangles / 3;
		}
	}
}
