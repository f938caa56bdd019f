/*
 * Keeps running scripts and a library of reusable scripts in static collections, and drives the
 * running ones once per frame through update. Scripts passed to addScript go into the autorun list
 * or the sub-script list according to their autorun flag, and are also indexed by name. update
 * executes only the autorun list; sub-scripts serve as named sources for getScript, which hands
 * out clones. Library scripts loaded from a config file live in a separate registry that getScript
 * falls back to and that removeAll leaves untouched. Disabling a script type pauses its autorun
 * scripts without removing them.
 */
using System.Collections.Generic;
using Animation2;
using App;
using App.Processing;
using ni.serialization;
using ni.utils.str;
using System;
using ni.game.logic;
using ni.utils.log;
using UnityEngine;

namespace ni.manuscript
{
  // движок манускриптов, все скрипты попадают в этот движок, 
  // после добавления скрипт живет до того, как выполнит все команды или будет удален из движка либо заменен новым скриптом с тем же именем
  public static class ManuscriptEngine
  {
    #region variables
    private static readonly List<Manuscript> myScripts = new List<Manuscript>();
    private static readonly Dictionary<string, Manuscript> myScriptsByName = new Dictionary<string, Manuscript>();

    private static readonly List<Manuscript> mySubScripts = new List<Manuscript>();

    /// <summary>
    /// Library scripts from loadEngineScripts; the list keeps duplicates, while the map holds the
    /// last script added under each name.
    /// </summary>
    private static readonly Dictionary<string, Manuscript> myEngineScriptsByName = new Dictionary<string, Manuscript>();
    private static List<Manuscript> myEngineScripts = new List<Manuscript>();

    private static bool myExecutionAllowed = true;
    #endregion
    /// <summary>
    /// Types whose autorun scripts update skips entirely, including their completion handling.
    /// </summary>
    private static readonly HashSet<Str> myDisabledScriptTypes = new HashSet<Str>();

    #region static methods

    // получить клон скрипта из движка скриптов
    public static Manuscript getScript(string name)
    {
      // Running scripts take precedence over library scripts with the same name. Either way a
      // clone is returned, which starts at command 0 and can run without changing the stored
      // script.
      myScriptsByName.TryGetValue(name, out var result);
      if (result != null)
      {
        return result.clone();
      }

      myEngineScriptsByName.TryGetValue(name, out result);
      if (result == null)
      {
        GameContext.GetLogger(LogLevel.manuscript)?.Log("yellow", "ManuscriptEngine: cannot find manuscript with name = " + name);
        return null;
      }
      return result.clone();
    }

    public static void enableScriptsForType(Str type, bool enable)
    {
      if(enable)
      {
        myDisabledScriptTypes.Remove(type);
      }
      else
      {
        myDisabledScriptTypes.Add(type);
      }
    }

    public static bool isEnabledScriptsForType(Str type)
    {
      return !myDisabledScriptTypes.Contains(type);
    }

    /// <summary>
    /// The list chosen depends on isAutorun(). A name already in use has its map entry replaced,
    /// but the earlier script stays in its list and keeps running.
    /// </summary>
    public static void addScript(Manuscript script)
    {
      if (script == null)
      {
        throw new GameDataException("script must be not null");
      }

      if (script.isAutorun())
      {
        myScripts.Add(script);
      }
      else
      {
        mySubScripts.Add(script);
      }

      if (myScriptsByName.ContainsKey(script.getName()))
      {
        myScriptsByName[script.getName()] = script;
        return;
      }
      myScriptsByName.Add(script.getName(), script);
    }

    /// <summary>
    /// Removes by reference from the list chosen by the current autorun flag, and removes whatever
    /// script the name currently maps to.
    /// </summary>
    public static void removeScript(Manuscript script)
    {
      if (script == null)
      {
        throw new GameDataException("script must be not null");
      }

      if (script.isAutorun())
      {
        myScripts.Remove(script);
      }
      else
      {
        mySubScripts.Remove(script);
      }
      myScriptsByName.Remove(script.getName());
    }

    /// <summary>
    /// Counts only autorun scripts; sub-scripts are not included.
    /// </summary>
    public static int getCount()
    {
      return myScripts.Count;
    }

    public static void allowExecution(bool isAllowed)
    {
      myExecutionAllowed = isAllowed;
    }

    /// <summary>
    /// Both lists are walked backwards so that RemoveAt does not shift entries not yet visited.
    /// </summary>
    public static void removeScriptsByType(Str type)
    {
      for (int ii = myScripts.Count - 1; ii >= 0; ii--)
      {
        Manuscript script = myScripts[ii];
        if (script.getType() == type)
        {
          myScriptsByName.Remove(script.getName());
          myScripts.RemoveAt(ii);
        }
      }

      for (int ii = mySubScripts.Count - 1; ii >= 0; ii--)
      {
        Manuscript script = mySubScripts[ii];
        if (script.getType() == type)
        {
          myScriptsByName.Remove(script.getName());

          mySubScripts.RemoveAt(ii);
        }
      }
    }

    /// <summary>
    /// Leaves the library registry alone, so getScript can still clone library scripts afterwards;
    /// every type is enabled again.
    /// </summary>
    public static void removeAll()
    {
      myScripts.Clear();
      mySubScripts.Clear();
      myScriptsByName.Clear();
      myDisabledScriptTypes.Clear();

    }

    /// <summary>
    /// Only autorun scripts receive the listener; sub-scripts of the same type are skipped.
    /// </summary>
    public static void addCompletedDelegateForScriptsByType(Str type, ActionHandler completed)
    {
      for (int ii = myScripts.Count - 1; ii >= 0; ii--)
      {
        Manuscript script = myScripts[ii];
        if (script.getType() == type)
        {
          script.addCompletedListener(completed);
        }
      }
    }
    
    
    #endregion

    /// <summary>
    /// Does nothing while execution is disallowed or in editor mode. Autorun scripts are walked
    /// from the end, so removing one during the loop does not disturb the remaining indices.
    /// </summary>
    public static void update()
    {
      if (!myExecutionAllowed || GameContext.EditorMode)
      {
        return;
      }

      for (int ii = myScripts.Count - 1; ii >= 0; ii--)
      {
        Manuscript script = myScripts[ii];
        // This check comes before the completion check, so a finished script of a disabled type
        // stays in the list, and its completion listeners wait until the type is enabled again.
        if (myDisabledScriptTypes.Contains(script.getType()))
        {
          continue;
        }

        //если скрипт полностью исполнен, то из скрипта вызывается complete(), после чего скрипт удаляется из двух массивов
        if (script.isMarkedToRemove())
        {
          script.completed();
          myScripts.RemoveAt(ii);
          // The name entry is removed only if it still points at this script, since addScript may
          // have replaced it with a newer script of the same name.
          if (myScriptsByName.TryGetValue(script.getName(), out var named) && named == script)
            myScriptsByName.Remove(script.getName());
          continue;
        }

        //обернуто в try catch, когда например прерывается игровая логика к примеру.
        try
        {
          // When an exception escapes, the increment in Manuscript.execute is skipped; unless the
          // command moved the index itself, the same command runs again next frame.
          script.execute(Time.deltaTime);
        }
        catch (Exception e)
        {
          GameContext.errorManager.registerException(e, "");
          GameContext.GetLogger(LogLevel.manuscript)?.Log("red", e.Message);
          GameContext.GetLogger(LogLevel.manuscript)?.Log("red", e.StackTrace);
          GameContext.GetLogger(LogLevel.manuscript)?.Log("red", e.GetType().ToString());
        }
      }
    }

    /// <summary>
    /// Reads the name first for the constructor, then the whole object, and registers the result;
    /// the JSON autorun state decides which list the script joins.
    /// </summary>
    public static Manuscript loadScript(JsonSerializer serializer)
    {
      if (serializer == null)
      {
        throw new GameDataException("script serializer must not be null");
      }

      Manuscript manuscript = new Manuscript(serializer.getString("name", ""));
      manuscript.unSerialize(serializer);

      addScript(manuscript);
      return manuscript;
    }

    /// <summary> Загрузка скриптов с файла, содержит часто используемые скрипты </summary>
    public static void loadEngineScripts()
    {
      // If the file cannot be read into a serializer, this method returns without loading
      // anything; otherwise "scenarios" holds one script object per item.
      JsonSerializer serializer = JsonSerializer.createFromCommonTextFile(strLibPath, false);
      if(serializer == null)
      {
        return;
      }
      JsonSerializer.Array scriptArray = serializer.getJsonSerializerArray("scenarios");
      if(scriptArray != null)
      {
        for(int ii = 0;ii<scriptArray.size();ii++)
        {
          JsonSerializer itemSerializer = scriptArray.getItem(ii);
          Manuscript manuscript = new Manuscript(itemSerializer.getString("name", ""));
          manuscript.unSerialize(itemSerializer);
          // Library scripts go only into the library registry, so update does not execute them.
          addEngineScript(manuscript);
        }
      }
    }

    public static void addEngineScript(Manuscript script)
    {
      if (script == null)
      {
        throw new GameDataException("script must be not null");
      }

      myEngineScripts.Add(script);
      if (myEngineScriptsByName.ContainsKey(script.getName()))
      {
        myEngineScriptsByName[script.getName()] = script;
        return;
      }
      myEngineScriptsByName.Add(script.getName(), script);
    }

    private static readonly Str strLibPath = Str.create("Config/manuscriptEngineLibrary");
  }
}
