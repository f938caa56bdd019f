/*
 * Builds a registry of ease delegates keyed by a "ClassName.methodName" string derived by
 * reflection, so an ease can be looked up by that string, by index or by delegate. The static
 * constructor registers 41 functions: linear, plus four variants for each of ten families, with
 * the elastic family giving punch instead of an out-in variant. Every key for a delegate is
 * rebuilt with getTweenEaseFuncRepresentation, so a new ease is found only if addDelegate
 * registers it here.
 */
namespace ni.tween.ease
{
	using System.Text;
	using Events;
	using ni.utils.str;

	/// <summary>
	/// All nimble ease functions in one place.
	/// </summary>
	public static class	EaseFunctions
	{
		private static readonly KeyedRegistry<Str, TweenEaseFunc>	myDelegatesMap;
		/// <summary>
		/// Reused by every representation call instead of allocating a new builder. Clear at the
		/// start of each call discards the previous key.
		/// </summary>
		private static readonly StringBuilder			myBuilder;
		//******************************************************************************************

		static EaseFunctions()
		{
			myDelegatesMap = new KeyedRegistry<Str, TweenEaseFunc>(true, "EaseFunctions.myDelegatesMap");
			myBuilder = new StringBuilder();

			addDelegate(EaseLinear.easeNone);
			
			addDelegate(EaseBack.easeIn);
			addDelegate(EaseBack.easeOut);
			addDelegate(EaseBack.easeInOut);
			addDelegate(EaseBack.easeOutIn);

			addDelegate(EaseBounce.easeIn);
			addDelegate(EaseBounce.easeOut);
			addDelegate(EaseBounce.easeInOut);
			addDelegate(EaseBounce.easeOutIn);

			addDelegate(EaseCircular.easeIn);
			addDelegate(EaseCircular.easeOut);
			addDelegate(EaseCircular.easeInOut);
			addDelegate(EaseCircular.easeOutIn);

			addDelegate(EaseCubic.easeIn);
			addDelegate(EaseCubic.easeOut);
			addDelegate(EaseCubic.easeInOut);
			addDelegate(EaseCubic.easeOutIn);

			addDelegate(EaseElastic.easeIn);
			addDelegate(EaseElastic.easeOut);
			addDelegate(EaseElastic.easeInOut);
			addDelegate(EaseElastic.punch);

			addDelegate(EaseExponential.easeIn);
			addDelegate(EaseExponential.easeOut);
			addDelegate(EaseExponential.easeInOut);
			addDelegate(EaseExponential.easeOutIn);

			addDelegate(EaseQuadratic.easeIn);
			addDelegate(EaseQuadratic.easeOut);
			addDelegate(EaseQuadratic.easeInOut);
			addDelegate(EaseQuadratic.easeOutIn);

			addDelegate(EaseQuartic.easeIn);
			addDelegate(EaseQuartic.easeOut);
			addDelegate(EaseQuartic.easeInOut);
			addDelegate(EaseQuartic.easeOutIn);

			addDelegate(EaseQuintic.easeIn);
			addDelegate(EaseQuintic.easeOut);
			addDelegate(EaseQuintic.easeInOut);
			addDelegate(EaseQuintic.easeOutIn);

			addDelegate(EaseSinusoidal.easeIn);
			addDelegate(EaseSinusoidal.easeOut);
			addDelegate(EaseSinusoidal.easeInOut);
			addDelegate(EaseSinusoidal.easeOutIn);
		}
		//******************************************************************************************

		private static void addDelegate(TweenEaseFunc tweenEaseFunc)
		{
			myDelegatesMap.set(Str.create(getTweenEaseFuncRepresentation(tweenEaseFunc)), tweenEaseFunc);
		}
		//******************************************************************************************

		public static string getTweenEaseFuncRepresentation(TweenEaseFunc tweenEaseFunc)
		{
			myBuilder.Clear();

			var methodInfo = tweenEaseFunc.Method;
			// ReflectedType.Name carries no namespace, so EaseQuadratic.easeIn yields
			// "EaseQuadratic.easeIn". Two classes with the same simple name and method name would
			// give the same key.
			myBuilder.Append(methodInfo.ReflectedType.Name).Append(".").Append(methodInfo.Name);
			return myBuilder.ToString();
		}
		//******************************************************************************************

		public static TweenEaseFunc getTweenEaseFuncFromString(Str name)
		{
			return myDelegatesMap.get(name);
		}

		public static int getTweenEaseFuncCount()
		{
			return myDelegatesMap.count();
		}

		public static TweenEaseFunc getTweenEaseFunc(int index)
		{
			return myDelegatesMap.getAt(index);
		}

		public static int getTweenEaseFuncIndex(TweenEaseFunc tweenEaseFunc)
		{
			// Rebuilds the key from the delegate's method, so a different delegate instance
			// pointing at a registered static method maps to the same entry.
			Str str = Str.create(getTweenEaseFuncRepresentation(tweenEaseFunc));
			return myDelegatesMap.getIndex(str);
		}

		public static Str getTweenEaseFuncString(int index)
		{
			return myDelegatesMap.getKeyAt(index);
		}
	}
}
