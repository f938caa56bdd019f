/*
 * Small single-call manuscript functions. Two store level numbers from LogicHelper into the result
 * variable, one sets the text of a named text object, and one switches a scene object on or off.
 * Each execute returns true and changes nothing when its target is not found.
 */
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using UnityEngine;
using Components;
using ni.manuscript;
using ni.serialization;

namespace ni.manuscript.expressions.functions
{
	public class GetLevelToPlay : BinaryFunctionExpression
	{
		public GetLevelToPlay()
			:base("getLevelToPlay")
		{
			
		}		
		
		public override IManuscriptExpression create()
		{
			return new GetLevelToPlay();
		}	
		
		public override bool execute(Manuscript script, float deltaTime)
		{		
			// Converted to float before being stored; GetFirstNotPassedLevel does the same.
			script.getVar(myResultVarName).setValue( (float)LogicHelper.getLevelToPlay() );
			return true;
		}
	}
	
	public class GetFirstNotPassedLevel : BinaryFunctionExpression
	{
		public GetFirstNotPassedLevel()
			:base("getFirstNotPassedLevel")
		{
			
		}		
		
		public override IManuscriptExpression create()
		{
			return new GetFirstNotPassedLevel();
		}	
		
		public override bool execute(Manuscript script, float deltaTime)
		{		
			script.getVar(myResultVarName).setValue( (float)LogicHelper.getFirstNotPassedLevel() );
			return true;
		}        
	}        
    
    public class SetTextFunction : BinaryFunctionExpression
    {
        public SetTextFunction()
            : base("setTextFunction")
        {

        }

        public override IManuscriptExpression create()
        {
            return new SetTextFunction();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            VarExpression textObjectName = script.getVar(myVar1);
            VarExpression text = script.getVar(myVar2);

            // The value of myVar1's variable is the object name, searched for deeply. When nothing
            // matches, nothing changes.
            TextObjectTMP textObject = BaseObject.staticFindChildByNameDeep<TextObjectTMP>( textObjectName.getValue() );
            if (textObject != null)
            {
                textObject.setText(text.getValue());
            }

            return true;
        }
    }

    public class SetObjectActive : BinaryFunctionExpression
    {
        public SetObjectActive()
            : base("setObjectActive")
        {

        }

        public override IManuscriptExpression create()
        {
            return new SetObjectActive();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            VarExpression var1 = script.getVar(myVar1);
            VarExpression var2 = script.getVar(myVar2);

            // myVar1's variable may hold a BaseObject directly, or an Entity whose EntityTransform
            // supplies one. myVar2's value is read as the active flag.
            BaseObject baseOb = var1.getValueAsObject() as BaseObject;
            if (baseOb == null)
            {
                Core.Entity entity = var1.getValueAsObject() as Core.Entity;
                if (entity != null)
                {
                    baseOb = entity.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
                }
            }
            if (baseOb != null)
            {
                baseOb.setActive(var2.getValueAsBool());
            }

            return true;
        }
    }
}
