/*
 * Holds one script as an ordered list of command objects and steps through it: each call to
 * execute runs only the command at the current index, and the index advances once that command
 * reports it has finished. Variables live in a per-script dictionary. Lookups fall back to the
 * parent script, and a name found nowhere becomes a new variable whose value is the name itself,
 * so command operands can be written as literals. Commands are built from JSON by a static factory
 * that maps each "cmd" string to a registered prototype and asks that prototype for a fresh
 * instance. Completion listeners fire only when completed() is called from outside, while the
 * optional after-command delegate runs inside execute before the index moves, which lets it
 * redirect the script.
 */
using ni.manuscript.expressions;
using ni.manuscript.expressions.functions;
using ni.manuscript.expressions.functions.searchfunctions;
using ni.serialization;
using ni.utils.log;
using ni.utils.str;
using System;
using System.Collections.Generic;
using App;
using App.Processing;
using Core;
using ni.game.logic;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.manuscript
{
  //манускрипт который описывает вариант игры, туториал или сессию
  public class Manuscript : ISerializable
  {
    #region additional
    /// <summary>
    /// Signature of the hook that execute invokes after a command returns true and before the index
    /// is incremented, so any index the hook sets is still advanced by one afterwards.
    /// </summary>
    public delegate void AfterCommandExecuteDelegate(Manuscript manuscript, IManuscriptExpression manuscriptExpression);
    #endregion

    #region members
    private string myName;
    /// <summary>
    /// Script category; the engine skips scripts whose type is in its disabled set and removes
    /// scripts by type.
    /// </summary>
    private Str myType;
    private bool myAutorun;
    /// <summary>
    /// Index of the command to run next; any value at or beyond the command count means the script
    /// is finished (see isMarkedToRemove).
    /// </summary>
    private int myCurrentCommand;
    /// <summary>
    /// Variables declared in this script, keyed by name; also receives variables that getVar
    /// auto-creates when this script has no parent.
    /// </summary>
    private readonly Dictionary<string, VarExpression> myVars = new Dictionary<string, VarExpression>();
    private readonly List<IManuscriptExpression> myExpressions = new List<IManuscriptExpression>();
    /// <summary>
    /// Fallback scope searched by getVar when a name is not found locally; not copied by clone.
    /// </summary>
    private Manuscript myParentScript;
    /// <summary>
    /// Multicast listeners invoked by completed(); removeCompletedListener clears all of them at
    /// once.
    /// </summary>
    private ActionHandler myCompletedDelegate;
    #endregion

    /// <summary>
    /// Runs once before Manuscript is first used; the initializer of myClasses has already run, so
    /// the dictionary exists when the prototypes are registered here.
    /// </summary>
    static Manuscript()
    {
      myClasses.Clear();
      addFactoryClass(new VarExpression());
      addFactoryClass(new ConcatExpression());
      addFactoryClass(new TraceExpression());
      addFactoryClass(new DebugExpression());
      addFactoryClass(new GotoExpression());
      addFactoryClass(new PlaySoundExpression());
      addFactoryClass(new RemoveSoundExpression());
      addFactoryClass(new PlayMusicExpression());
      addFactoryClass(new AddBackgroundMusicExpression());
      addFactoryClass(new ScriptExpression());
      addFactoryClass(new IfExpression());
      addFactoryClass(new ParallelExecution());
      addFactoryClass(new AllCompletedExecution());
      addFactoryClass(new AllCompletedExpression());
      addFactoryClass(new AdditionExpression());
      addFactoryClass(new CompareExpression());
      addFactoryClass(new NotEqualsCompareExpression());
      addFactoryClass(new CloseCurrentWindow());
      addFactoryClass(new DelayExpression());
      addFactoryClass(new ReadUserProfile());
      addFactoryClass(new WriteUserProfileBool());
      addFactoryClass(new OpenWindow());
      addFactoryClass(new WaitForAction());
      addFactoryClass(new WaitForClick());
      addFactoryClass(new WaitForCalcVar());
      addFactoryClass(new WaitAndSetForCalcVar());
      addFactoryClass(new PauseGameplayExpression());
      addFactoryClass(new GetCalcVar());
      addFactoryClass(new SetCalcVar());
      addFactoryClass(new AddCalcVar());
      addFactoryClass(new GetFirstNotPassedLevel());
      addFactoryClass(new GetLevelToPlay());
      addFactoryClass(new CheckGameplayModeWithTime());
      addFactoryClass(new CheckCollectorEdition());
      addFactoryClass(new CreateSelector());
      addFactoryClass(new RemoveSelector());
      addFactoryClass(new WaitUnblockAllSpots());
      addFactoryClass(new WaitVisibility());
      addFactoryClass(new CheckCompletedLevel());
      addFactoryClass(new WaitButtonClick());
      addFactoryClass(new DestroyExpression());
      addFactoryClass(new FindByNameExpression());
      addFactoryClass(new SetTextObject());
      addFactoryClass(new SetTextFunction());
      addFactoryClass(new ShadingInScreen());
      addFactoryClass(new ShadingOutScreen());
      addFactoryClass(new CreateMeshAnimatorExpression());
      addFactoryClass(new FindByObjNameExpression());
      addFactoryClass(new FindByLabelComponentExpression());
      addFactoryClass(new ChangeSequenceExpression());
      addFactoryClass(new DestroyExpressionMA());
      addFactoryClass(new DarkenAllObjects());
      addFactoryClass(new RemoveDarkenAllObjects());
      addFactoryClass(new CheckPath());
      addFactoryClass(new CheckObjectDeleted());
      addFactoryClass(new CheckSequence());
      addFactoryClass(new OpenTransparentFogScreen());
      addFactoryClass(new CloseFogScreen());
      addFactoryClass(new AddTutorialObject());
      addFactoryClass(new AddTutorialObjectMultiple());
      addFactoryClass(new RemoveTutorialObject()); 
      addFactoryClass(new RemoveAllTutorialObjects());
      addFactoryClass(new AddTutorialArrow());
      addFactoryClass(new RemoveTutorialArrow());
      addFactoryClass(new OpenDialogBox());
      addFactoryClass(new OpenTutorialBox());
      addFactoryClass(new CloseTutorialBox());
      addFactoryClass(new SetObjectActive());
      addFactoryClass(new MoveCameraExpression());
      addFactoryClass(new StartDialog());
      addFactoryClass(new StartComics());
      addFactoryClass(new OpenNotificationWindow());
    }

    /// <summary>
    /// The name given here is overwritten by unSerialize with the JSON "name" field, or with an
    /// empty string if that field is absent.
    /// </summary>
    public Manuscript(string name)
    {
      myName = name;
    }

    #region Callbacks

    public void addCompletedListener(ActionHandler completed)
    {
      myCompletedDelegate += completed;
    }

    /// <summary>
    /// Drops every listener, including those added by the tutorial hook, not just the most recent
    /// one.
    /// </summary>
    public void removeCompletedListener()
    {
      myCompletedDelegate = null;
    }

    #endregion

    public void setParentScript(Manuscript parent)
    {
      myParentScript = parent;
    }

    public string getName()
    {
      return myName;
    }

    public bool isAutorun()
    {
      return myAutorun;
    }

    public void setAutorun(bool autorun)
    {
      myAutorun = autorun;
    }

    public Str getType()
    {
      return myType;
    }

    public void setType(Str type)
    {
      myType = type;
    }

    //сбрасывает скрипт и возвращает к началу выполнения
    public void reset()
    {
      // Only the index is rewound; variables and the internal state of commands, such as a delay's
      // remaining time, keep their current values.
      myCurrentCommand = 0;
    }

    //выставляет индекс скрипта в соответствии с аргументом
    public void setCurrentCommand(int index)
    {
      myCurrentCommand = index;
    }

    //получает выполняемый индекс скрипта
    public int getCurrentCommand()
    {
      return myCurrentCommand;
    }

    //реализация выхода по значению endOfScript перед командой goto. сразу выставлем индекс на чило команд скрипта
    public void endOfScript()
    {
      myCurrentCommand = myExpressions.Count;
    }

    public void addVar(VarExpression varExpression)
    {
      // Duplicate names are ignored, so the first variable registered under a name stays and later
      // declarations with that name are dropped.
      if (!myVars.ContainsKey(varExpression.getName()))
      {
        myVars.Add(varExpression.getName(), varExpression);
      }
    }


    public VarExpression getVar(string varName)
    {
      VarExpression varExpression;
      myVars.TryGetValue(varName, out varExpression);
      // The parent's getVar never returns null, because it creates whatever it cannot find. In a
      // script with a parent, a missing name is therefore created in the outermost ancestor, and
      // the creation block below runs only for a script without a parent.
      if (varExpression == null && myParentScript != null)
      {
        varExpression = myParentScript.getVar(varName);
        if (varExpression != null)
        {
          return varExpression;
        }
      }

      //если скрипт не смог получить переменную, то он создает новую с таким именем, причем имя = значению
      if (varExpression == null)
      {
        // Example: getVar("5"), with no variable "5" in reach, yields a new variable holding "5",
        // stored under the key "5" so that later lookups reuse it.
        varExpression = new VarExpression();
        varExpression.setValue(varName);
        myVars.Add(varName, varExpression);
        return varExpression;
      }

      return varExpression;
    }

    /// <summary>
    /// Resolves a variable to a single entity. It returns a direct Entity, the first item of a
    /// non-empty List&lt;Entity&gt;, or the entity of a BaseObject; an empty list or any other
    /// value gives null.
    /// </summary>
    public Entity getVarAsEntity(string varName)
    {
      object varValue = getVar(varName).getValueAsObject();

      if (varValue is Entity)
      {
        return varValue as Entity;
      }
      if (varValue is List<Entity>)
      {
        List<Entity> entities = varValue as List<Entity>;
        if (entities.Count <= 0)
        {
          return null;
        }
        return entities[0];
      }
      if (varValue is ni.game.based.BaseObject)
      {
        return ((ni.game.based.BaseObject)varValue).getEntity();
      }

      return null;
    }

    /// <summary>
    /// Copies the name, autorun flag, type and a clone of each command. Variables, the current
    /// index, the parent, completion listeners and the after-command delegate are not copied, so
    /// the copy starts at command 0 with no local variables.
    /// </summary>
    public Manuscript clone()
    {
      Manuscript manuscript = new Manuscript(myName);
      manuscript.myAutorun = myAutorun;
      manuscript.myType = myType;
      for (int ii = 0; ii < myExpressions.Count; ii++)
      {
        manuscript.myExpressions.Add(myExpressions[ii].clone());
      }

      return manuscript;
    }

    /// <summary>
    /// Writes "state":"autorun" only when autorun is set and "type" only when it is non-empty, then
    /// one array item per command in order; unSerialize reads the same keys back.
    /// </summary>
    public void serialize(JsonSerializer serializer)
    {
      serializer.add("name", myName);
      if (myAutorun)
      {
        serializer.add("state", "autorun");
      }
      if (!Str.isNullOrEmpty(myType))
      {
        serializer.add("type", myType);
      }

      JsonSerializer.Array scriptArray = serializer.addArray("script");
      foreach (IManuscriptExpression expression in myExpressions)
      {
            expression.serialize(scriptArray.addItem());
      }
    }

    public void unSerialize(JsonSerializer serializer)
    {
      myName = serializer.getString("name", "");
      // Any "state" other than "autorun", or a missing one, leaves the script non-autorun, and
      // this flag decides which engine list the script joins.
      myAutorun = serializer.getString("state", "") == "autorun";
      myType = serializer.getStr("type", Str.Empty);
      JsonSerializer.Array scriptArray = serializer.getJsonSerializerArray("script");
      // Name, autorun and type are already set at this point, so a script without a "script" array
      // is kept with no commands and counts as finished at once.
      if (scriptArray == null)
      {
        GameContext.GetLogger(LogLevel.error)?.Log("script array = null");
        return;
      }
      // Commands are appended rather than replaced, so calling unSerialize twice on one instance
      // doubles the command list.
      for (int ii = 0; ii < scriptArray.size(); ii++)
      {
        JsonSerializer itemSerializer = scriptArray.getItem(ii);
        // An unknown command name comes back as a no-op expression rather than null, so the
        // unSerialize call below always has a target.
        IManuscriptExpression expression = createExpression(itemSerializer);
        expression.unSerialize(itemSerializer);
        myExpressions.Add(expression);
      }
    }

    public void completed()
    {
      myCompletedDelegate?.Invoke();
    }

    /// <summary>
    /// Runs at most one command per call. A command that returns false is called again on the next
    /// tick at the same index; a command that returns true fires the after-command delegate and
    /// then the index advances by one.
    /// </summary>
    public void execute(float deltaTime)
    {
      if (myCurrentCommand < myExpressions.Count)
      {
        // The index is captured first because the command may move myCurrentCommand, for example
        // through gotoLabel, while it executes; the delegate still receives the command that
        // actually ran.
        int index = myCurrentCommand;
        if (myExpressions[index].execute(this, deltaTime))
        {
          afterCommandExecuteDelegate?.Invoke(this, myExpressions[index]);
          // The increment applies to whatever index the command or the delegate left. A jump to
          // position 4 followed by a true result continues at 5, and endOfScript (index = Count)
          // becomes Count + 1, which isMarkedToRemove still treats as finished.
          myCurrentCommand++;
        }
      }
    }

    /// <summary>
    /// Returns the position of the first "script" command that is a ScriptExpression named
    /// "library_end_tutorial", or -1 if there is none.
    /// </summary>
    public int getLibraryEndTutorialCommandFirstIndex()
    {
      for(int ii = 0;ii< myExpressions.Count;ii++)
      {
        if(myExpressions[ii].getCommand() == "script")
        {
          ScriptExpression script = myExpressions[ii] as ScriptExpression;
          if (script != null)
          {
            if (script.getName() == "library_end_tutorial")
            {
              return ii;
            }
          }
        }
      }
      return -1;
    }

    /// <summary>
    /// Uses &gt;= rather than == because the increment in execute can push the index one past the
    /// command count after endOfScript.
    /// </summary>
    public bool isMarkedToRemove()
    {
      return myCurrentCommand >= myExpressions.Count;
    }

    #region Script factory
    /// <summary>
    /// Maps each command name to its prototype; in this class, only create() is called on the
    /// stored instances.
    /// </summary>
    private static readonly Dictionary<string, IManuscriptExpression> myClasses = new Dictionary<string, IManuscriptExpression>();

    /// <summary>
    /// Public, so other code can register further commands; a name that is already registered makes
    /// Dictionary.Add throw.
    /// </summary>
    public static void addFactoryClass(IManuscriptExpression expressionClass)
    {
      myClasses.Add(expressionClass.getCommand(), expressionClass);
    }

    public static IManuscriptExpression createExpression(JsonSerializer serializer)
    {
      string cmd = serializer.getString("cmd", "");
      myClasses.TryGetValue(cmd, out var result);
      if (result == null)
      {
        GameContext.GetLogger(LogLevel.debug)?.Log("red", "комманда: " + cmd + ", не найдена");
        return new NOPExpression();
      }
      // Returns a fresh instance with no settings; the caller must still call unSerialize on it
      // with the same JSON item.
      return result.create();
    }
    #endregion

    /// <summary>
    /// Returns true only for the special label "endOfScript", which moves the index to the end. Any
    /// other label jumps to the first command carrying that label and returns false, and a label
    /// that matches nothing leaves the index unchanged.
    /// </summary>
    public bool gotoLabel(string label)
    {
      if (label == "endOfScript")
      {
        endOfScript();
        return true;
      }
      _gotoLabel(label);
      return false;
	}

    #region auxiliary methods
    private void _gotoLabel(string label)
    {
      for (int ii = 0; ii < myExpressions.Count; ii++)
      {
        IManuscriptExpression expression = myExpressions[ii];
        // The first match wins, so duplicate labels always jump to the earliest command.
        if (label == expression.getLabel())
        {
          myCurrentCommand = ii;
          break;
        }
      }
    }
    #endregion

    /// <summary>
    /// Combined hook fired by execute; it is set through addAfterCommandExecuteDelegate and not
    /// copied by clone.
    /// </summary>
    private AfterCommandExecuteDelegate afterCommandExecuteDelegate;

    private static readonly Str str_tutorial_ = Str.create("tutorial_");
    /// <summary>
    /// Tutorial hook that acts only while the user profile's hint checkbox is off. It retypes the
    /// script, disables the tutorial script type in the engine, and sends the script either to its
    /// library_end_tutorial command or to its end. It also adds a listener that, on completion,
    /// restores the tutorial type and sets IsTutorialActive to 0.
    /// </summary>
    public static void afterTutorialCommandExecuteHolder(Manuscript manuscript, IManuscriptExpression manuscriptExpression)
    {
      if (!GameContext.userProfile.GetHintCheckboxState())
      {
        manuscript.setType(str_tutorial_);

        ManuscriptEngine.enableScriptsForType(SystemStrings.str_tutorial, false);
        
        int libraryStartFirstIndex = manuscript.getLibraryEndTutorialCommandFirstIndex();
        //если команды с end не выполнялись, то устанавливаем текущую команду на конец) иначе пропускаем их
        if (libraryStartFirstIndex >= 0  &&  manuscript.getCurrentCommand() < libraryStartFirstIndex)
        {
          // The hook runs before execute increments the index, so setting index - 1 makes the
          // library command run next. Example: the library command is at 7 and the current index
          // is 3, so the index is set to 6 and execute raises it to 7. When that command
          // completes, the index is 7, which is not below 7, so the else branch ends the script.
          manuscript.setCurrentCommand(libraryStartFirstIndex - 1);
        }
        else
        {
          // Reached when there is no library command or it has already been passed. The index
          // becomes the command count, and the increment in execute puts it one past, which still
          // marks the script for removal.
          manuscript.endOfScript();
        }

        // A listener is added each time this branch runs, and every added listener runs when
        // completed() fires.
        manuscript.addCompletedListener(()=>
        {
          manuscript.setType(SystemStrings.str_tutorial);
          GameContext.logicManager.getVariable(SystemStrings.str_IsTutorialActive).setValue(0);
        });
      }
    }

    /// <summary>
    /// Combines the new handler with any hook already set; the handlers run in the order they were
    /// added.
    /// </summary>
    public void addAfterCommandExecuteDelegate(AfterCommandExecuteDelegate afterCommandExecuteDelegate)
    {
      if (this.afterCommandExecuteDelegate == null)
      {
        this.afterCommandExecuteDelegate = afterCommandExecuteDelegate;
        return;
      }
      this.afterCommandExecuteDelegate += afterCommandExecuteDelegate;
    }

  }
}
