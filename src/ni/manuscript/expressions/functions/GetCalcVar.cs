/*
 * Manuscript function "getCalcVar", which copies a logic calc variable's value into the script's
 * result variable. The "calcvar" key names a script variable whose value is, in turn, the calc
 * variable's name. execute resolves that name against the level logic manager first and the global
 * one second.
 */
using ni.manuscript;
using ni.game.based;
using App;
using ni.game.logic;
using ni.serialization;
using ni.game.based.text;
using ni.utils.str;
using ni.utils.calc;

namespace ni.manuscript.expressions.functions
{
    public class GetCalcVar : BinaryFunctionExpression
    {
        string myCalcVar;

        public GetCalcVar()
            : base( "getCalcVar" )
        {

        }

        public override IManuscriptExpression create()
        {
            return new GetCalcVar();
        }

        public override IManuscriptExpression clone()
        {
            GetCalcVar e = (GetCalcVar)base.clone();

            e.myCalcVar = myCalcVar;

            return e;
        }

        public override void serialize( JsonSerializer serializer )
        {
            base.serialize( serializer );

            serializer.add( "calcvar", myCalcVar );
        }

        public override void unSerialize( JsonSerializer serializer )
        {
            myCalcVar = serializer.getString( "calcvar", "" );

            base.unSerialize( serializer );
        }

        public override bool execute( Manuscript script, float deltaTime )
        {
            // Two-step lookup: if the script variable named by myCalcVar holds "gold", the calc
            // variable named gold is read.
            VarExpression calcVarExp = script.getVar( myCalcVar );
            Str calcVarName = Str.create( calcVarExp.getValue() );
            CalcVar calcVar = GameContext.logicManager.getVariable( calcVarName );

            if (calcVar == null)
            {
                calcVar = GameContext.globalLogicManager.getVariable( calcVarName );
            }

            // If neither manager knows the name, the miss is logged and the result variable keeps
            // its old value; the call still returns true.
            if (calcVar == null)
            {
                GameContext.GetLogger( LogLevel.manuscript )?.Log( "red", "Cannot find CalcVar:" + calcVarExp.getValue() );
                return true;
            }

            script.getVar( myResultVarName ).setValue( calcVar.getValue() );

            return true;
        }
    }
}
