/*
 * Logs errors and collects exceptions. Each registered exception is logged and added to two lists:
 * a "new" list that clearExceptions empties and an "all" list that is kept. In debug mode a report
 * with level name, editor flag, message, stack trace and type is mailed, once per distinct report
 * text for this instance.
 */
using System;
using System.Collections.Generic;
using App;
using ni.game.based;
using ni.utils.mail;
using ni.utils.str;

namespace ni.core {
using static GameContext;

public class ErrorManager {

    private readonly List<Exception> myNewExceptions = new();
    private readonly List<Exception> myAllExceptions = new();
    
    private HashSet<String> mySentExceptions = new();
    
    public void registerError(String contextMessage) => GetErrorLogger(LogLevel.error)?.Log(contextMessage);
    
    public void registerException(Exception exception, String contextMessage = "") {
        
        myNewExceptions.Add(exception);
        myAllExceptions.Add(exception);

        GetErrorLogger(LogLevel.error)?.Log("black", contextMessage, exception);

        if (ConfigConstants.DebugMode()) {
            var levelObject = LevelObject.getLevelObject();
            var levelName = levelObject != null ? levelObject.getWindowName() : null;
            // A missing level object or window name falls back to Str.Empty, so the report still
            // gets a Level field.
            if (levelName == null) levelName = Str.Empty;

            var name = levelName.String;
            var additionalData = 
                "Level=" + name +
                ", isEditorMode=" + EditorMode +
                "\n" + 
                 exception.Message +
                "\n" + 
                 exception.StackTrace +
                "\n" +
                 exception.GetType() + 
                "\n";
            // Duplicates are detected by the whole report text, so the same exception on another
            // level, or with another stack trace, is mailed again.
            if (!mySentExceptions.Contains(additionalData)) {
                MailSender.sendExceptionToDevelopers(additionalData);
                mySentExceptions.Add(additionalData);
            }
        }
    }

    public void addException(Exception exception, String contextMessage, String solution) {
        registerException(exception, contextMessage);
    }

    public List<Exception> getAllExceptions()  => myAllExceptions;

    public List<Exception> getNewExceptions() => myNewExceptions;

    public void clearExceptions() => myNewExceptions.Clear();
} 
}
