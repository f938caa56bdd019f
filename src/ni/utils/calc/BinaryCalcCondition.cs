/*
 * Base for conditions that compare one CalcVar against a fixed threshold, with check supplied by
 * each subclass. startListen subscribes to the variable and reports this condition to a callback
 * on each change; serialization stores the variable's name, the op and the threshold.
 */
using ni.game.logic;
using ni.serialization;

namespace ni.utils.calc
{
	public abstract class BinaryCalcCondition : ICalcCondition, ISerializable
	{
		private readonly string myOP;
		private readonly LogicManager myLogicManager;
		private CalcVar myVar;
		private float myValue;
		private ulong myVarListenerId;
		private DelegateVarChanged myVarChanged;


		protected BinaryCalcCondition( LogicManager logicManager, CalcVar var, float value, string op )
		{
			myLogicManager = logicManager;
			myVar = var;
			myValue = value;
			myOP = op;
		}


		/// <summary>
		/// Leaves the variable null, so unSerialize must run before listening, checking or
		/// serializing.
		/// </summary>
		protected BinaryCalcCondition( LogicManager logicManager, string op )
		{
			myLogicManager = logicManager;
			myOP = op;
		}

		public string getOp() { return myOP; }


		public CalcVar getCalcVar() { return myVar; }


		public float getValue() { return myValue; }


		public void setValue( float value )
		{
			myValue = value;
		}


		public void startListen( DelegateVarChanged varChanged )
		{
			myVarChanged = varChanged;
			// Subscribes a member method, which the listener holder needs; the returned id is what
			// stopListen removes.
			myVarListenerId = myVar.addValueListener( setValueListener );
		}

		public void stopListen()
		{
			myVarChanged = null;
			myVar.removeValueListener( myVarListenerId );
		}

		public void setValueListener( CalcVar calcVar, float oldValue, float newValue )
		{
			// The old and new values are ignored; the callback only learns which condition's
			// variable changed.
			if( myVarChanged != null )
				myVarChanged( this );
		}

		public void serialize( JsonSerializer serializer )
		{
			serializer.add( "name", myVar.getName().String );
			serializer.add( "op", myOP );
			serializer.add( "value", myValue );
		}

		public void unSerialize( JsonSerializer serializer )
		{
			// The op is not read back, because it is fixed by the subclass that
			// CalcConditionFabric chose from it.
			myVar = myLogicManager.getVariable( serializer.getStr( "name" ), 0 );
			myValue = serializer.getFloat( "value", 0 );
		}

		public abstract bool check();
	}
}
