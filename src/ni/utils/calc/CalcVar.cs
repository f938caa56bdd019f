/*
 * A float variable that notifies listeners and feeds CalcRules when its value changes. Writes go
 * through _setValue, which validates, clamps, compares with the current value and, on a change,
 * stores it and calls listeners; the public setters then call promoteChange so rules that use this
 * variable as a source recalculate. Listeners are held by id in WeakReferenceHolder entries and
 * are added and removed lazily around dispatch, so changes made from inside a listener don't
 * disturb the loop. Reads and writes can be redirected through RealValueGetter and
 * RealValueSetter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ni.utils.debug;
using ni.utils.math;
using ni.utils.str;
using App;
using Animation2;

namespace ni.utils.calc
{
	/// <summary>
	/// Needs a delegate with a target object, as from a member method; isAlive reports whether the
	/// weak reference to that target still holds.
	/// </summary>
	internal class WeakReferenceHolder
	{
		private readonly WeakReference myReference;
		private readonly CalcVar.SetValueListener myCallback;
		private readonly MethodInfo myMethod;
		private readonly ulong __id;

		public WeakReferenceHolder( CalcVar.SetValueListener target, ulong id )
		{
			__id = id;
			Guard.NullLocalVariable( target.Method, "target.Method" );
			Guard.NullLocalVariable( target.Target, "target.Target: Probably lambda is used for listening. Please, use member method" );

			myMethod = target.Method;
			myReference = new WeakReference( target.Target );
			myCallback = (CalcVar.SetValueListener)Delegate.CreateDelegate( typeof( CalcVar.SetValueListener ), myReference.Target, myMethod, true );
		}


		public bool isAlive()
		{
			return myReference.IsAlive;
		}


		public void invoke( CalcVar calcVar, float oldValue, float newValue )
		{
			myCallback?.Invoke( calcVar, oldValue, newValue );
		}

		public bool equals( ulong id )
		{
			return __id == id;
		}

		public ulong getId()
		{
			return __id;
		}
	}


	public class CalcVar
	{
		public delegate float _RealValueGetter();

		public delegate void _RealValueSetter( float value );

		public delegate void SetValueListener( CalcVar calcVar, float oldValue, float newValue );


		public static readonly PositiveStrongValidator POSITIVE_STRONG_VALIDATOR = new PositiveStrongValidator();

		private readonly Str myName;
		/// <summary>
		/// False marks an entry to skip now and to remove once no dispatch is running.
		/// </summary>
		private readonly
			List<bool>
			myListenersAlive = new List<bool>(); //indices should be equals to indices in mySetValueListeners

		private readonly IValidator myValidator;
		private readonly List<CalcRule> myRulesAsTarget = new List<CalcRule>();

		private readonly List<WeakReferenceHolder> mySetValueListeners = new List<WeakReferenceHolder>();

		private readonly HashSet<ulong>
			myQueueToRemove = new HashSet<ulong>(); //contains listeners id while listerer processing

		private readonly List<WeakReferenceHolder>
			myNewListeners = new List<WeakReferenceHolder>(); //new listeners for addig on next setValue

		/// <summary>
		/// Shared by all instances, so listener ids are unique across every CalcVar; the first id
		/// handed out is 1.
		/// </summary>
		private static ulong __id;

		private bool myHasMinValue;

		private float myMinValue;

		private bool myHasMaxValue;

		private float myMaxValue;
		private readonly float myDefaultValue;

		private float myValue;
		private List<CalcRule> myRules = new List<CalcRule>();
		/// <summary>
		/// Depth of nested onSetValue calls, as when a listener changes this same variable.
		/// </summary>
		private int onSetValueRerun;


		public CalcVar( Str name, float value, float defaultValue = 0, IValidator validator = null )
		{
			myName = name;
			myValue = value;
			myDefaultValue = defaultValue;
			myValidator = validator;
		}

		[Obsolete]
		public bool hasMinValue()
		{
			return myHasMinValue;
		}

		[Obsolete]
		public void setMinValue( float minValue )
		{
			myMinValue = minValue;
			myHasMinValue = true;
		}

		[Obsolete]
		public float getMinValue()
		{
			return myMinValue;
		}

		[Obsolete]
		public void removeMinValue()
		{
			myHasMinValue = false;
		}


		[Obsolete]
		public bool hasMaxValue()
		{
			return myHasMaxValue;
		}

		[Obsolete]
		public void setMaxValue( float minValue )
		{
			myMaxValue = minValue;
			myHasMaxValue = true;
		}

		[Obsolete]
		public float getMaxValue()
		{
			return myMaxValue;
		}

		[Obsolete]
		public void removeMaxValue()
		{
			myHasMaxValue = false;
		}


		/// <summary>
		/// провайдер реального значения "переменной"
		/// </summary>
		public _RealValueGetter RealValueGetter { get; set; }

		/// <summary>
		/// устанавливает реальное значение "переменной"
		/// </summary>
		public _RealValueSetter RealValueSetter { get; set; }


		/// <summary>
		/// Возвращает имя переменной.
		/// </summary>
		public Str getName()
		{
			return myName;
		}


		private void onSetValue( float oldValue, float newValue )
		{
			// Staged listeners are promoted before dispatch, so one added since the last change
			// already hears this one. Listeners run from last added to first.
			onSetValueRerun++;
			for( var i = 0; i < myNewListeners.Count; i++ )
			{
				mySetValueListeners.Add( myNewListeners[i] );
				myListenersAlive.Add( true );
			}
			myNewListeners.Clear();

			for( var i = mySetValueListeners.Count - 1; i >= 0; i-- )
			{
				var listener = mySetValueListeners[i];

				// Dead, queued or collected entries are marked rather than removed, which keeps
				// indices valid for any outer dispatch still looping.
				if( myListenersAlive[i] && listener.isAlive() && !myQueueToRemove.Contains( listener.getId() ) )
				{
					try
					{
						listener.invoke( this, oldValue, newValue );
					}
					catch( Exception e )
					{
						// A throwing listener is reported and logged, and the remaining listeners
						// still run.
						GameContext.errorManager.registerException( e, "" );
						var logger = GameContext.GetLogger( null );
						logger?.Log( "Error in CalcVar( " + myName + " ).OnSetValue ( " + myValue + " ): " + e );
					}
				}
				else
				{
					myListenersAlive[i] = false;
				}
			}

			// Only the outermost call compacts both lists, dropping marked and queued entries
			// together.
			if( --onSetValueRerun == 0 )
			{
				for( var i = mySetValueListeners.Count - 1; i >= 0; i-- )
				{
					if( !myListenersAlive[i] || myQueueToRemove.Contains( mySetValueListeners[i].getId() ) )
					{
						mySetValueListeners.RemoveAt( i );
						myListenersAlive.RemoveAt( i );
					}
				}
			}

			myQueueToRemove.Clear();
		}


		public ulong addValueListener( SetValueListener listener )
		{
			__id++;

			// The listener is only staged here; it joins dispatch at the next value change and is
			// called for that change.
			WeakReferenceHolder weakReference = new WeakReferenceHolder( listener, __id );

			myNewListeners.Add( weakReference );
			return __id;
		}

		public void removeValueListener( ulong id )
		{
			// Removal is deferred: the id is skipped and dropped during the next dispatch.
			myQueueToRemove.Add( id );
		}


		public void addRule( CalcRule rule )
		{
			myRules.Add( rule );
		}

		internal void addRuleAsTarget( CalcRule rule )
		{
			myRulesAsTarget.Add( rule );
		}

		public float getValue()
		{
			return RealValueGetter == null ? myValue : RealValueGetter();
		}


		/// <summary>
		/// Returns whether the value changed, without touching rules; setValueImpl and
		/// CalcRule.calculate decide on promotion. A validator may throw before anything changes,
		/// as PositiveStrongValidator does for negatives.
		/// </summary>
		public bool _setValue( float value )
		{
			if( myValidator != null )
			{
				myValidator.validate( value );
			}
			// Obsolete bounds clamp the value: with a max of 10, writing 15 stores 10, and if 10
			// was already current nothing fires.
			if( myHasMinValue )
			{
				if( myMinValue > value )
				{
					value = myMinValue;
				}
			}
			if( myHasMaxValue )
			{
				if( myMaxValue < value )
				{
					value = myMaxValue;
				}
			}

			var oldValue = getValue();
			if( NIMathUtils.notEqual( value, oldValue ) )
			{
				if( RealValueSetter != null )
				{
					// The redirected setter runs before listeners hear of the change; myValue is
					// still kept.
					RealValueSetter( value );
				}

				myValue = value;
				onSetValue( oldValue, value );
				return true;
			}
			return false;
		}

		private float setValueImpl( float value )
		{
			if( _setValue( value ) )
			{
				promoteChange();
			}
			// Returns the value read back, which can differ from the request after clamping or
			// through RealValueGetter.
			return getValue();
		}

		public void setDefaultValue()
		{
			setValue( myDefaultValue );
		}

		public float getDefaultValue()
		{
			return myDefaultValue;
		}

		public void removeRules()
		{
			// Swapped first because each rule's removeRule calls back into removeRule here, which
			// then finds an empty list instead of changing the one being looped over.
			var oldRules = myRules;
			myRules = new List<CalcRule>();
			for( var i = 0; i < oldRules.Count; i++ )
			{
				oldRules[i].removeRule();
			}

			for( var i = 0; i < myRulesAsTarget.Count; i++ )
			{
				myRulesAsTarget[i].removeRule();
			}

			myRulesAsTarget.Clear();
		}

		public void removeRule( CalcRule rule )
		{
			// Removing first ends the mutual recursion with CalcRule.removeSourceValue, which
			// calls back here once.
			if( myRules.Remove( rule ) )
			{
				rule.removeSourceValue( this );
			}
		}


		public void promoteChange( bool suppress = false )
		{
			// Each rule recalculates its target, which promotes in turn when it changes, so a
			// change spreads along chains of rules.
			var currentRules = myRules;

			for( var i = 0; i < currentRules.Count; i++ )
			{
				currentRules[i].calculate();
			}
		}


		public static CalcVar createFromStringValue( Str name, string value, IValidator validator = null )
		{
			float fvalue;
			if( NIMathUtils.TryParse( value, out fvalue ) )
			{
				// The parsed number becomes both the current and the default value; unparsable
				// text gives null.
				return new CalcVar( name, fvalue, fvalue, validator );
			}
			return null;
		}


		public float inc( float value )
		{
			return setValueImpl( getValue() + value );
		}


		/// <summary>
		/// The sum is computed in float and the result truncated: a value of 2.5 incremented by 1
		/// returns 3.
		/// </summary>
		public int inc( int value )
		{
			return (int)setValueImpl( getValue() + value );
		}


		public float dec( float value )
		{
			return setValueImpl( getValue() - value );
		}


		public int dec( int value )
		{
			return (int)setValueImpl( getValue() - value );
		}


		public float mul( float value )
		{
			return setValueImpl( getValue() * value );
		}


		public int mul( int value )
		{
			return (int)setValueImpl( getValue() * value );
		}


		public float setValue( float value )
		{
			return setValueImpl( value );
		}


		public int setValue( int value )
		{
			return (int)setValueImpl( value );
		}

		public float asFloat()
		{
			return getValue();
		}

		public interface IValidator
		{
			void validate( float value );
			void validate( int value );
		}

		public class PositiveStrongValidator : IValidator
		{
			public void validate( float value )
			{
				if( value < 0 ) throw new GameDataException();
			}

			public void validate( int value )
			{
				if( value < 0 ) throw new GameDataException();
			}
		}
	}
}
