/*
 * Manuscript functions for selectors, calc variables, tutorial objects, darkening, pausing and
 * camera moves. Most finish in one call and return true. SetCalcVar repeats GetCalcVar's lookup
 * and then writes a new value. MoveCameraExpression spans several calls, using two flags set by a
 * tween callback to report completion.
 */
using ni.game.based;
using ni.game.logic;
using Core;
using Components;
using App;
using App.Processing;
using ni.manuscript;
using ni.game.tutorial;
using ni.serialization;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions
{
	public class RemoveSelector : BinaryFunctionExpression
	{		
		public RemoveSelector()
			:base("removeSelector")
		{
			
		}
		
		public override IManuscriptExpression create()
		{
			return new RemoveSelector();
		}		

	    public override bool execute(Manuscript script, float deltaTime)
	    {
            // Values that are not entities are ignored.
            Entity entity = script.getVar(myVar1).getValueAsObject() as Entity;
            if (entity != null)
            {
                ObjectSelector.removeObjectSelector(entity);
            }

	        return true;
	    }
	}

    public class SetCalcVar : BinaryFunctionExpression
    {
        string myCalcVar;

        public SetCalcVar()
            : base( "setCalcVar" )
        {

        }

        public override IManuscriptExpression create()
        {
            return new SetCalcVar();
        }

        public override IManuscriptExpression clone()
        {
            SetCalcVar e = (SetCalcVar)base.clone();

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
            // The same two-step lookup as GetCalcVar: myCalcVar names a script variable whose
            // value is the calc variable's name. That name is tried in the level logic manager,
            // then the global one.
            VarExpression calcVarExp = script.getVar( myCalcVar );
            utils.str.Str calcVarName = utils.str.Str.create( calcVarExp.getValue() ); ;
            utils.calc.CalcVar calcVar = GameContext.logicManager.getVariable( calcVarName );

            if (calcVar == null)
            {
                calcVar = GameContext.globalLogicManager.getVariable( calcVarName );
            }

            if (calcVar == null)
            {
                GameContext.GetLogger( LogLevel.manuscript )?.Log( "red", "Cannot find CalcVar:" + calcVarExp.getValue() );
                return true;
            }

            // The result variable receives the value read before the write below, so it holds the
            // previous value. Example: a calc var at 3 and a linked variable at 5 leave the result
            // at 3 and the calc var at 5.
            script.getVar( myResultVarName ).setValue( calcVar.getValue() );

            VarExpression linkedVar = script.getVar( myVar1 );
            // The calc var is written only when myVar1 resolves to a script variable, whose value
            // is read as a float.
            if (linkedVar != null)
            {
                calcVar.setValue( linkedVar.getValueAsFloat() );
            }

            return true;
        }
    }

    public class RemoveTutorialObject : BinaryFunctionExpression
    {
        public RemoveTutorialObject()
            : base("removeTutorialObject")
        {

        }

        public override IManuscriptExpression create()
        {
            return new RemoveTutorialObject();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            // A missing entity is skipped; both branches return true.
            Entity entity = script.getVarAsEntity(myVar1);
            if (entity != null)
            {
                TutorialManager.removeObject(entity);
                return true;
            }
            return true;
        }
    }

    public class RemoveDarkenAllObjects : BaseFunctionExpression
    {
        public RemoveDarkenAllObjects()
            : base("removeDarkenAllObjects")
        {

        }

        public override IManuscriptExpression create()
        {
            return new RemoveDarkenAllObjects();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            ni.ui.WindowManager.setDarkenAllObject( false );
            return true;
        }
    }

    public class RemoveAllTutorialObjects : BinaryFunctionExpression
    {
        public RemoveAllTutorialObjects()
            : base("removeAllTutorialObjects")
        {

        }

        public override IManuscriptExpression create()
        {
            return new RemoveAllTutorialObjects();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            TutorialManager.removeAllObjects();
            return true;
        }
    }

    public class RemoveTutorialArrow : BinaryFunctionExpression
    {
        public RemoveTutorialArrow()
            : base("removeTutorialArrow")
        {

        }

        public override IManuscriptExpression create()
        {
            return new RemoveTutorialArrow();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            TutorialManager.removeArrow();
            return true;
        }
    }
    public class PauseGameplayExpression : BinaryFunctionExpression
    {
        public PauseGameplayExpression()
            : base("pauseGameplayByTutorial")
        {

        }

        public override IManuscriptExpression create()
        {
            return new PauseGameplayExpression();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {            
                VarExpression var1 = script.getVar(myVar1);
                // The flag comes from the value of the variable named by myVar1, not from the name
                // itself.
                bool pause = var1.getValueAsBool();
                TimeManager.SetPauseByTutorial( pause );
            return true;
        }
    }

    public class MoveCameraExpression : BinaryFunctionExpression
    {
        /// <summary>
        /// Set by the tween callback when the camera move ends. The next execute then clears state
        /// and returns true.
        /// </summary>
        bool isComplete = false;
        /// <summary>
        /// True while the tween runs. Every execute in that time returns false without restarting
        /// the move.
        /// </summary>
        bool isRunning = false;

        public MoveCameraExpression()
            : base("moveCamera")
        {

        }

        public override IManuscriptExpression create()
        {
            return new MoveCameraExpression();
        }

        /// <summary>
        /// Call order: the first call starts the move and returns false, and calls during the move
        /// return false. The first call after the callback fires resets both flags and returns
        /// true.
        /// </summary>
        public override bool execute(Manuscript script, float deltaTime)
        {
            if (isRunning)
            {
                return false;
            }
            if (isComplete)
            {
                clear();
                return true;
            }

            VarExpression vExpObj1 = script.getVar(myVar1);

            // The target is the entity in myVar1's variable, or the first element when it holds a
            // list of entities. An empty list or any other value ends the expression at once with
            // true.
            Entity entity = null;
            object varAsObj = vExpObj1.getValueAsObject();
            var singleEntity = varAsObj as Entity;
            var entityList = varAsObj as System.Collections.Generic.List<Entity>;
            if (singleEntity != null)
                entity = singleEntity;
            else if (entityList != null && entityList.Count > 0)
                entity = entityList[0];
            if (entity == null)
                return true;

            isRunning = true;

            // The camera moves to the entity's 2D position. Completion arrives later through the
            // callback, which only flips the flags that execute checks on later calls.
            ni.tween.TweenEffects.moveLevelWithCinemaEffect(entity.getComponent<EntityTransform>(EntityTransform.index).GetPosition2D(), 
                new ActionHandler(() =>
                    {
                        isComplete = true;
                        isRunning = false;
                    }), 
                false, false);

            return false;
        }

        /// <summary>
        /// Resets both flags as well as the base state, so the expression can run again from the
        /// start.
        /// </summary>
        public override void clear()
        {
            base.clear();

            isComplete = false;
            isRunning = false;
        }
    }
}
