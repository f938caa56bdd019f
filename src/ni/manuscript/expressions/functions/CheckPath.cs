/*
 * Waits until the worker base has a path to one of the target entities. On the first run it
 * registers a SpotUnblockedEvent listener and keeps returning false. No path test is made at
 * registration; each event makes the listener test the targets with PathFinderServer.isPathExist,
 * starting from the worker base entity. On success the reachable entity is stored as the
 * variable's object value, the listener is removed and isFound is set, so the next execute
 * completes.
 */
using App;
using Components;
using Core;
using ni.algo.graph;
using ni.game.logic;
using ni.serialization;
using ni.utils.str;
using ni.events;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions
{
   public class CheckPath : BinaryFunctionExpression
   {
      Str myLabel;
      Str myObjName;

      /// <summary>
      /// Set inside the event callback and read on the next execute.
      /// </summary>
      bool isFound = false;

      IListenerHolder unblockSpotListener;

      public CheckPath() : base("checkPath") { }

      public override IManuscriptExpression create() { return new CheckPath(); }

      override public IManuscriptExpression clone()
      {
         CheckPath result = (CheckPath)base.clone();

         result.myLabel = myLabel;
         result.myObjName = myObjName;

         return result;
      }

      override public void serialize(JsonSerializer serializer)
      {
         base.serialize(serializer);
         if(Str.isNullOrEmpty(myLabel) == false)
         {
            serializer.add("label", myLabel);
         }

         if (Str.isNullOrEmpty(myObjName) == false)
         {
            serializer.add("objName", myObjName);
         }
      }

      override public void unSerialize(JsonSerializer serializer)
      {
         myObjName = serializer.getStr("objName");
         myLabel = serializer.getStr("label");
         base.unSerialize(serializer);
      }

      override public bool execute(Manuscript script, float deltaTime)
      {
         if(isFound == true)
         {
            return true;
         }

         // A live listener means the search is already running; returning false keeps the step
         // waiting without registering a second listener.
         if(unblockSpotListener != null)
         {
            return false;
         }

         var var1 = script.getVar(myVar1);
         var entities = var1.getValueAsObject() as System.Collections.Generic.List<Entity>;
         if(entities == null )
         {
            var entity = var1.getValueAsObject() as Entity;
            if (entity != null)
            {
               // A single Entity is wrapped in a new list, so both shapes of variable go through
               // the same loop.
               entities = new System.Collections.Generic.List<Entity> { entity };
            }
         }
         if (entities != null && entities.Count > 0)
         {
            unblockSpotListener = GameContext.eventRouter.registerListener<SpotUnblockedEvent>((SpotUnblockedEvent evt) =>
            {
               // The loop runs backwards so that removing dead entities does not shift the indices
               // still to be visited. When the variable held a List, the removals change that same
               // list.
               for(var i = entities.Count - 1; i >= 0; i--)
               {
                  if( entities[i].isAlive() == false )
                  {
                     entities.Remove( entities[i] );
                  } else
                  {
                     if(PathFinderServer.isPathExist(WorkerBaseComponent.GetWorkerBaseEntity( SystemStrings.str_worker ), entities[i], 0)== true )
                     {
                        // Overwriting the object value means a variable that held a list now holds
                        // only the entity that was found.
                        var1.setObjectValue( entities[i] );
                        unblockSpotListener.unlisten();
                        unblockSpotListener = null;
                        isFound = true;
                        return;
                     }
                  }
               }
            } );
         } else
         {
            GameContext.GetChannelLogger(LogLevel.debug)?.Log("red", "CheckPathToEntity: не найдена цель или база рабочего");
            return true;
         }


         return false;
      }

      override public void clear()
      {
         // Removing the listener here stops callbacks from reaching a step that has been reset.
         if (unblockSpotListener != null)
         {
            unblockSpotListener.unlisten();
            unblockSpotListener = null;
         }
         isFound = false;
      }
   }
}
