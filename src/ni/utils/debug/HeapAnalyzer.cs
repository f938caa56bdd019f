/*
 * Watches registered objects for growth in a caller-supplied count: add records a weak reference,
 * a count callback and the registering stack trace, snapshot resets each baseline to the current
 * count, and report logs entries whose count rose above the baseline. Both passes drop entries
 * whose object was collected. testBaseCollidersLeak separately logs colliders whose listener
 * reports it is no longer alive.
 */
using System.Collections.Generic;

using UnityEngine;
using App;
using App.Processing;
using Collections;
using ni.utils.str;
using ni.manuscript;
using ni.utils.log;
using ni.utils.material;
using ni.utils.colliders;
using ni.tween;
using ni.game.based;
using System;
using System.Diagnostics;
using ni.utils.conversions;
using ni.game.logic;

namespace ni.utils.debug
{
	public static class HeapAnalyzer 
	{
		public static readonly List<Entry> myObjects = new List<Entry>( );
		public static readonly HashSet<string> mySet = new HashSet<string>( );
		/// <summary>
		/// Always returns null; the starting count is taken by the Entry constructor at
		/// registration.
		/// </summary>
		public static object add( object obj, string name, CountProvider countDelegate )
		{					
			myObjects.Add( new Entry( obj, name, new StackTrace( true ), countDelegate ) );
			return null;
		}

		public static void report()
		{
			// Walks backward so RemoveAt on collected entries does not skip the next one.
			for (int i = myObjects.Count - 1; i >= 0; i--)
			{
				Entry entry = myObjects[i];
				if (!entry.obj.IsAlive)
				{
					myObjects.RemoveAt(i);
					continue;
				}

				int count = entry.countDelegate( );
				int delta = count - entry.snapshot;

				// An entry must survive several report calls before it is logged: generation is 0
				// on the first call and the stack trace string is built only once generation
				// exceeds 2, so growth is first reported on the fourth call.
				if ( entry.old && delta > 0 )
				{
					if ( entry.generation > 2 && entry.strCallstack == null )
					{
						entry.strCallstack = entry.callStack.ToString();
						if ( !mySet.Contains( entry.strCallstack ) )
						{
							mySet.Add( entry.strCallstack );
						}
					}

					if ( entry.strCallstack != null )
					{
						UnityEngine.Debug.LogError( "leak: " + entry.name + " " + delta + "/" + count + " ... " + entry.strCallstack );
					}
				}

				entry.old = true;
				// The baseline only moves up, so a shrinking count never lowers it and later
				// growth is measured from the highest count seen.
				if( delta > 0 )
				{
					entry.snapshot = count;
				}
				entry.generation++;
			}
		}

		public class Entry
		{
			public WeakReference obj;
			public string strCallstack;
			public StackTrace callStack;
			public CountProvider countDelegate;
			public int snapshot;
			public string name;
			public bool old;
			public int generation;
			public Entry( object obj, string name, StackTrace callStack, CountProvider countDelegate )
			{
				this.name = name;
				this.obj = new WeakReference( obj );
				this.callStack = callStack;
				this.countDelegate = countDelegate;
				this.snapshot = countDelegate( );
			}
		}

		public static void snapshot()
		{
			for (int i = myObjects.Count - 1; i >= 0; i--)
			{
				Entry entry = myObjects[i];
				if (!entry.obj.IsAlive)
				{
					myObjects.RemoveAt(i);
					continue;
				}

				entry.snapshot = entry.countDelegate( );
			}
		}

		public static void testBaseCollidersLeak()
		{
			foreach( HashMap<Collider, BaseCollider>.Entry item in GameContext.windowManager.getRegisteredColliders() )
			{
				BaseCollider collider = item.Value;
				if( !collider.getListener().isAlive() )
				{
					UnityEngine.Debug.LogError( "variableValue.getListener() = " + collider.getListener().getName() );
				}
			}

			foreach( HashMap<Collider, BaseCollider>.Entry item in BaseCollider.getBaseColliders() )
			{
				BaseCollider collider = item.Value;
				if( !collider.getListener().isAlive() )
				{
					UnityEngine.Debug.LogError( "baseColliders.getListener() = " + collider.getListener().getName() );
				}
			}
		}
	}
}
