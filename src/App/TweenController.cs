/*
 * Runs an in-game editor for trying out single-value tweens on one cube Transform. OnGUI draws
 * panels where the user edits a name, a duration and start and finish values, picks a transform
 * channel and picks an ease method found by reflection; the user can then play, chain, save or
 * load tweens. The edited fields together describe the current Tween, which is built fresh for
 * each play, add or save. Playing resets the cube first, and ResetCube also runs when a tween
 * completes, so each run starts from the same pose. Update advances GameContext and TweenEngine
 * every frame, and Start must run before OnGUI so that the setter and the ease group exist.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ni.tween;
using ni.tween.ease;
using ni.utils;
using ni.utils.material;
using ni.utils.math;
using UnityEngine;

namespace App
{
	public class TweenController : MonoBehaviour
	{
		public delegate TweenSetter TweenSetterFactory(object p0);
		private string tweenName = "Test";

		private float duration = 2f;

		private float startValue = -10f;

		private float finishValue = 10f;

		/// <summary>
		/// Ease delegate used by every new Tween; it changes when an ease button is clicked or a
		/// single tween is loaded.
		/// </summary>
		private TweenEaseFunc myTweenFunction = EaseLinear.easeNone;

		private string currentActionMode = "position";

		/// <summary>
		/// Delegate bound to a Lifecycle setter instance on cube; TweenSerializer reads that
		/// instance back from the delegate's Target when saving.
		/// </summary>
		private TweenSetter myTweenSetter;

		/// <summary>
		/// Tweens collected for a chain; playing or saving wraps a ToArray copy of it in a new
		/// TweenChain.
		/// </summary>
		private List<ITween> iTweenList = new List<ITween>();

		/// <summary>
		/// Ease class whose methods the ease panel lists; it is null until Start, and DrawEasePanel
		/// dereferences it.
		/// </summary>
		private Type chosenGroup;

		/// <summary>
		/// Must be assigned in the Inspector, because every setter, the loader and ResetCube act on
		/// it.
		/// </summary>
		public Transform cube;

		/// <summary>
		/// The tween that ResetCube removes from TweenEngine; null when nothing started here is
		/// running.
		/// </summary>
		private ITween iTweenPlaying;

		private void InitializeDefaults()
		{
			myTweenSetter = new TweenSetter(new Lifecycle.PositionXSetter(cube).SetValue);
			// Defaults to the first registered ease type, so this throws if TweenRegistry found no
			// ease types.
			chosenGroup = TweenRegistry.easeTypelist[0];
		}

		private void Start()
		{
			InitializeDefaults();
		}

		private void Update()
		{
			UpdateTweens();
		}

		private void OnGUI()
		{
			DrawAllPanels();
		}

		protected virtual void DrawAllPanels()
		{
			DrawValuesPanel();
			DrawActionPanel();
			DrawEasePanel();
			DrawPlaybackPanel();
			DrawFilePanel();
		}

		private void DrawFilePanel()
		{
			if (GUILayout.Button("Save Tween"))
			{
				TweenSerializer.SaveTween(new Tween(duration, startValue, finishValue, myTweenFunction, myTweenSetter), tweenName);
			}
			// The Button call is evaluated before the count check, so the button is drawn even for
			// an empty chain and a click on it is then ignored.
			if (GUILayout.Button("Save chain") && iTweenList.Count > 0)
			{
				TweenSerializer.SaveTween(new TweenChain(iTweenList.ToArray()), tweenName);
			}
			if (GUILayout.Button("Load File"))
			{
				// Loads from the "Tweens/" path built from the typed name and binds any setters to
				// cube; a null result from an unknown class leaves all state unchanged.
				ITween loaded = TweenSerializer.LoadTween("Tweens/" + Animation2.PathUtils.GetFileNameWithoutExtension(tweenName), cube);
				Tween loadedTween = loaded as Tween;
				if (loadedTween != null)
				{
					duration = loadedTween.getDuration();
					startValue = loadedTween.getStartValue();
					finishValue = loadedTween.getFinishValue();
					myTweenFunction = loadedTween.getTweenFunction();
					myTweenSetter = loadedTween.getTweenSetter();
					// A loaded single tween overwrites only the edit fields and leaves the chain
					// list untouched.
					return;
				}
				TweenChain loadedChain = loaded as TweenChain;
				if (loadedChain != null)
				{
					// A loaded chain replaces the chain list while the edit fields keep their
					// values.
					iTweenList = loadedChain.getTweens();
				}
			}
		}

		private void DrawPlaybackPanel()
		{
			if (GUILayout.Button("play current tween"))
			{
				PlayTween(new Tween(duration, startValue, finishValue, myTweenFunction, myTweenSetter));
			}
			if (GUILayout.Button("add current to chain"))
			{
				iTweenList.Add(new Tween(duration, startValue, finishValue, myTweenFunction, myTweenSetter));
			}
			if (GUILayout.Button("load name to chain"))
			{
				iTweenList.Add(TweenSerializer.LoadTween("Tweens/" + Animation2.PathUtils.GetFileNameWithoutExtension(tweenName), cube));
			}
			if (GUILayout.Button("play chain") && iTweenList.Count > 0)
			{
				PlayTween(new TweenChain(iTweenList.ToArray()));
			}
			if (GUILayout.Button("clear chain"))
			{
				iTweenList.Clear();
				// This also stops anything playing, because ResetCube removes iTweenPlaying.
				ResetCube();
			}
		}

		public virtual void UpdateTweens()
		{
			GameContext.Tick();
			TweenEngine.update();
		}

		private void ResetCube()
		{
			if (iTweenPlaying != null)
			{
				// Removing the running tween stops it from writing to cube after the reset; this
				// path also runs from the completion delegate.
				TweenEngine.removeTween(iTweenPlaying);
				iTweenPlaying = null;
			}
			// Restores a fixed pose, scale and white color, and the pose matches the default
			// startValue of -10 on X; sharedMaterial is the material asset, so every renderer
			// using it shows the color change.
			cube.position = new Vector3(-10f, -4f, 0f);
			cube.rotation = Quaternion.identity;
			cube.localScale = new Vector3(1f, 1f, 1f);
			((Component)cube).GetComponent<Renderer>().sharedMaterial.SetColor(MaterialUtils._Color, Color.white);
		}

		private void PlayCurrentTween()
		{
			PlayTween(new Tween(duration, startValue, finishValue, myTweenFunction, myTweenSetter));
		}

		private void PlayTween(ITween tween)
		{
			// ResetCube must run before iTweenPlaying is reassigned; run afterwards, it would
			// remove the new tween instead of the old one.
			ResetCube();
			iTweenPlaying = tween;
			// On completion ResetCube snaps the cube back and clears iTweenPlaying.
			iTweenPlaying.setTweenCompletedDelegate(ResetCube);
			TweenEngine.addTween(iTweenPlaying);
		}

		private void DrawValuesPanel()
		{
			// The chain-length label gets its own 100-pixel column at x = 125, and the fields
			// below it lay out from the top-left.
			GUILayout.BeginArea(new Rect(125f, 0f, 100f, Screen.height));
			GUILayout.Label("Current Chain Length: " + iTweenList.Count);
			GUILayout.EndArea();
			GUILayout.Label("Name: ");
			tweenName = GUILayout.TextField(tweenName, 25);
			GUILayout.Label("duration: ");
			// On each OnGUI pass the field shows the stored value and is parsed back, so the float
			// round-trips through its text on every call; the field accepts at most 25 characters.
			duration = NIMathUtils.ParseToFloat(GUILayout.TextField(duration.ToString(), 25));
			GUILayout.Label("startValue: ");
			startValue = NIMathUtils.ParseToFloat(GUILayout.TextField(startValue.ToString(), 25));
			GUILayout.Label("endValue: ");
			finishValue = NIMathUtils.ParseToFloat(GUILayout.TextField(finishValue.ToString(), 25));
		}

		private void DrawEasePanel()
		{
			// The four right-hand columns are each 100 pixels wide and start at Screen.width minus
			// 500, 375, 250 and 125.
			GUILayout.BeginArea(new Rect(Screen.width - 250, 0f, 100f, Screen.height));
			GUILayout.Label("Ease Groups");
			foreach (Type item in TweenRegistry.easeTypelist)
			{
				if (GUILayout.Button(item.Name))
				{
					chosenGroup = item;
				}
			}
			GUILayout.EndArea();
			GUILayout.BeginArea(new Rect(Screen.width - 125, 0f, 100f, Screen.height));
			GUILayout.Label("Ease Types");
			GUILayout.Label(chosenGroup.Name);
			// GetMethods returns only public methods, so a non-public ease on the group never gets
			// a button.
			MethodInfo[] methods = chosenGroup.GetMethods();
			foreach (MethodInfo methodInfo in methods)
			{
				// Only static methods of TweenEaseFunc's signature can become the delegate; inherited
				// instance members such as ToString, EaseElastic's factories and EaseFunctions'
				// helpers are skipped.
				if (methodInfo.IsStatic && methodInfo.ReturnType == typeof(float) && methodInfo.GetParameters().Length == 4 && GUILayout.Button(methodInfo.Name))
				{
					myTweenFunction = (TweenEaseFunc)Delegate.CreateDelegate(typeof(TweenEaseFunc), methodInfo);
					// Choosing an ease immediately replays the current settings with it.
					PlayCurrentTween();
				}
			}
			GUILayout.EndArea();
		}

		private void DrawActionPanel()
		{
			// The left column picks the channel group, and the right column then offers the X, Y
			// and Z setters for that group.
			GUILayout.BeginArea(new Rect(Screen.width - 500, 0f, 100f, Screen.height));
			GUILayout.Label("Tween Action Group");
			if (GUILayout.Button("position"))
			{
				currentActionMode = "position";
			}
			if (GUILayout.Button("rotation"))
			{
				currentActionMode = "rotation";
			}
			if (GUILayout.Button("scale"))
			{
				currentActionMode = "scale";
			}
			GUILayout.EndArea();
			GUILayout.BeginArea(new Rect(Screen.width - 375, 0f, 100f, Screen.height));
			string text = currentActionMode;
			if (text != null)
			{
				switch (text)
				{
				case "position":
				{
					if (GUILayout.Button("set X position"))
					{
						// Each click builds a new setter bound to cube, which affects only tweens
						// created afterwards and not one that is already playing.
						myTweenSetter = new TweenSetter(new Lifecycle.PositionXSetter(cube).SetValue);
					}
					if (GUILayout.Button("set Y position"))
					{
						myTweenSetter = new TweenSetter(new Lifecycle.PositionYSetter(cube).SetValue);
					}
					if (GUILayout.Button("set Z position"))
					{
						myTweenSetter = new TweenSetter(new Lifecycle.PositionZSetter(cube).SetValue);
					}
					break;
				}
				case "rotation":
				{
					if (GUILayout.Button("set X rotation"))
					{
						myTweenSetter = new TweenSetter(new Lifecycle.RotationXSetter(cube).SetValue);
					}
					if (GUILayout.Button("set Y rotation"))
					{
						myTweenSetter = new TweenSetter(new Lifecycle.RotationYSetter(cube).SetValue);
					}
					if (GUILayout.Button("set Z rotation"))
					{
						myTweenSetter = new TweenSetter(new Lifecycle.RotationZSetter(cube).SetValue);
					}
					break;
				}
				case "scale":
				{
					if (GUILayout.Button("set X scale"))
					{
						myTweenSetter = new TweenSetter(new Lifecycle.ScaleXSetter(cube).SetValue);
					}
					if (GUILayout.Button("set Y scale"))
					{
						myTweenSetter = new TweenSetter(new Lifecycle.ScaleYSetter(cube).SetValue);
					}
					if (GUILayout.Button("set Z scale"))
					{
						myTweenSetter = new TweenSetter(new Lifecycle.ScaleZSetter(cube).SetValue);
					}
					break;
				}
				}
			}
			GUILayout.EndArea();
		}
	}
}
