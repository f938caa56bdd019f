/*
 * Gathers the ease classes that the editor and loader choose from, by reflecting over the
 * executing assembly, and lists the transform setter types. FindEaseType resolves a simple class
 * name against that ease list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ni.utils.str;
using UnityEngine;

namespace App
{
	public static class TweenRegistry
	{
		public static readonly Str easeTypeNamespace = Str.create("ni.tween.ease");

		public static List<Type> setterTypelist = CreateSetterTypeList();

		/// <summary>
		/// Static initializers run in textual order, so easeTypeNamespace must stay above this line
		/// or CollectTypesInNamespace receives null.
		/// </summary>
		public static readonly List<Type> easeTypelist = CollectTypesInNamespace(easeTypeNamespace);

		private sealed class EaseNameFilter
		{
			public string className;

			internal bool MatchesClassName(Type type)
			{
				return type.Name.Equals(className);
			}
		}

		private static List<Type> CollectTypesInNamespace(Str namespaceName)
		{
			Type[] types = Assembly.GetExecutingAssembly().GetTypes();
			List<Type> list = new List<Type>();
			Type[] array = types;
			foreach (Type type in array)
			{
				// An exact ordinal match excludes sub-namespaces, and the list order is whatever
				// GetTypes returns, which matters because the controller defaults to index 0.
				if (string.Equals(type.Namespace, namespaceName.String, StringComparison.Ordinal))
				{
					list.Add(type);
				}
			}
			return list;
		}

		public static Type FindEaseType(string className)
		{
			EaseNameFilter filter = new EaseNameFilter();
			filter.className = className;
			// Returns the first type whose simple name equals className, or null if none does.
			return easeTypelist.Find(filter.MatchesClassName);
		}

		public static Color LerpColor(Color from, Color to, float amount)
		{
			return new Color(from.r + to.r * amount, from.g + to.g * amount, from.b + to.b * amount, from.a + to.a * amount);
		}

		private static List<Type> CreateSetterTypeList()
		{
			return new List<Type>
			{
				typeof(Lifecycle.PositionXSetter),
				typeof(Lifecycle.PositionYSetter),
				typeof(Lifecycle.PositionZSetter),
				typeof(Lifecycle.RotationXSetter),
				typeof(Lifecycle.RotationYSetter),
				typeof(Lifecycle.RotationZSetter),
				typeof(Lifecycle.ScaleXSetter),
				typeof(Lifecycle.ScaleYSetter),
				typeof(Lifecycle.ScaleZSetter)
			};
		}
	}
}
