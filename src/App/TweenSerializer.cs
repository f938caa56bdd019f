/*
 * Converts tweens to and from JSON: each node has a "class" of "Tween" or "TweenChain". A single
 * tween stores its values, its setter type and its ease class and method names, and a chain nests
 * its children under "children". Writing walks the tween tree recursively into a file under
 * Assets/Resources/Tweens. Reading dispatches on "class" and rebuilds the same tree, recreating
 * each setter by type name and binding it to the given target. An unknown class reads back as
 * null.
 */
using System;
using ni.serialization;
using ni.tween;
using UnityEngine;

namespace App
{
	public static class TweenSerializer
	{
		private sealed class EaseTypeMatcher
		{
			public JsonSerializer serializer;

			internal bool MatchesEaseType(Type type)
			{
				// Reads the stored ease class name on each call and compares it with the type's
				// simple name.
				return type.Name.Equals(serializer.getString("tweenEaseType", ""));
			}
		}

		public static ITween LoadTween(string path, object target, bool tweenFlag = false)
		{
			// The target is bound to every setter in the tree, and tweenFlag is passed to every
			// Tween built.
			return ReadTween(JsonSerializer.createFromTextFile(null, path, true), target, tweenFlag);
		}

		public static void SaveTween(ITween tween, string name)
		{
			JsonSerializer serializer = new JsonSerializer();
			WriteTween(serializer, tween);
			// The name is used as given, so "Test" is written to Assets/Resources/Tweens/Test.txt
			// in UTF-8.
			global::Animation2.TextFileWriter writer = new global::Animation2.TextFileWriter("Assets/Resources/Tweens/" + name + ".txt", System.Text.Encoding.UTF8);
			writer.WriteAll(serializer.serialize());
		}

		private static ITween ReadTween(JsonSerializer serializer, object target, bool tweenFlag)
		{
			string text = serializer.getString("class", "");
			if (text != null)
			{
				switch (text)
				{
				case "Tween":
				{
					return ReadSingleTween(serializer, target, tweenFlag);
				}
				case "TweenChain":
				{
					return ReadTweenChain(serializer, target, tweenFlag);
				}
				}
			}
			return null;
		}

		private static Tween ReadSingleTween(JsonSerializer serializer, object target, bool tweenFlag)
		{
			EaseTypeMatcher matcher = new EaseTypeMatcher();
			matcher.serializer = serializer;
			float duration = matcher.serializer.getFloat("duration");
			float startValue = matcher.serializer.getFloat("startValue");
			float finishValue = matcher.serializer.getFloat("finishValue");
			// The ease type is matched by simple class name among the registry types, then the
			// method is found by name and TweenEaseFunc's parameters (EaseElastic's factories share
			// the names). No match gives a null type and throws here.
			TweenEaseFunc easeFunction = (TweenEaseFunc)Delegate.CreateDelegate(typeof(TweenEaseFunc), TweenRegistry.easeTypelist.Find(matcher.MatchesEaseType).GetMethod(matcher.serializer.getString("tweenEaseFunction", ""), new[] { typeof(float), typeof(float), typeof(float), typeof(float) }));
			// tweenSetterType holds the full type name without an assembly, so Type.GetType
			// resolves it only in this assembly or the core library; Activator needs the
			// parameterless constructor that each setter declares.
			global::Events.TweenSetterBase h = (global::Events.TweenSetterBase)Activator.CreateInstance(Type.GetType(matcher.serializer.getString("tweenSetterType", "")));
			// The target is bound before unSerialize runs on the new setter.
			h.BindTarget(target);
			h.unSerialize(matcher.serializer);
			return new Tween(duration, startValue, finishValue, easeFunction, new TweenSetter(h.SetValue), tweenFlag);
		}

		private static TweenChain ReadTweenChain(JsonSerializer serializer, object target, bool tweenFlag)
		{
			TweenChain tweenChain = new TweenChain(false);
			JsonSerializer.Array jsonSerializerArray = serializer.getJsonSerializerArray("children");
			// A chain saved with no tweens has no children array and loads back as an empty chain.
			if (jsonSerializerArray != null)
			{
				for (int i = 0; i < jsonSerializerArray.size(); i++)
				{
					JsonSerializer item = jsonSerializerArray.getItem(i);
					// Children are read through ReadTween, so nested chains recurse and a child of
					// unknown class adds null.
					tweenChain.addTween(ReadTween(item, target, tweenFlag));
				}
			}
			return tweenChain;
		}

		private static void WriteTween(JsonSerializer serializer, ITween source)
		{
			Tween tween = source as Tween;
			if (tween != null)
			{
				serializer.add("class", "Tween");
				WriteSingleTween(serializer, tween);
				return;
			}
			// Anything that is neither a Tween nor a TweenChain leaves the node empty, and that
			// node reads back as null.
			TweenChain tweenChain = source as TweenChain;
			if (tweenChain != null)
			{
				serializer.add("class", "TweenChain");
				WriteTweenChain(serializer, tweenChain);
			}
		}

		/// <summary>
		/// The setter is saved by casting the delegate's Target to TweenSetterBase, so only
		/// delegates built on such an instance's method can be saved; the ease is stored as the
		/// reflected class's simple name plus the method name.
		/// </summary>
		private static void WriteSingleTween(JsonSerializer serializer, Tween tween)
		{
			serializer.add("duration", tween.getDuration());
			serializer.add("startValue", tween.getStartValue());
			serializer.add("finishValue", tween.getFinishValue());
			((global::Events.TweenSetterBase)((Delegate)(object)tween.getTweenSetter()).Target).serialize(serializer);
			serializer.add("tweenEaseType", ((Delegate)tween.getTweenFunction()).Method.ReflectedType.Name);
			serializer.add("tweenEaseFunction", ((Delegate)tween.getTweenFunction()).Method.Name);
		}

		private static void WriteTweenChain(JsonSerializer serializer, TweenChain chain)
		{
			System.Collections.Generic.List<ITween> tweens = chain.getTweens();
			if (tweens.Count > 0)
			{
				JsonSerializer.Array children = serializer.addArray("children");
				foreach (ITween item in tweens)
				{
					WriteTween(children.addItem(), item);
				}
			}
		}
	}
}
