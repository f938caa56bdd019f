using ni.serialization;
using System;

namespace ni.manuscript.expressions
{
  //базовый класс для команд манускрипта. содержит базовую имплементацию команд label, и cmd(это название команды можно использовать в конструкторе потомков). 
  public class BaseExpression : IManuscriptExpression, ISerializable
  {
    private string myCommand;
    private string myLabel;

    //создает класс базового выражения с заданной командой, команда указывается один раз и больше не меняется!
    //у класса нет действия, поэтому execute всегда возвращает true
    public BaseExpression(string command)
    {
      myCommand = command;
    }

    public string getCommand()
    {
      return myCommand;
    }

    public string getLabel()
    {
      return myLabel;
    }

    //создает новый экземпляр команды
    public virtual IManuscriptExpression create()
    {
      return new BaseExpression(myCommand);
    }

    //клонирует команды, кроме названия команды
    public virtual IManuscriptExpression clone()
    {
      BaseExpression package = (BaseExpression)create();
      package.myLabel = myLabel;
      return package;
    }

    //сериализует команду, добавляя новый стринг
    public virtual void serialize(JsonSerializer serializer)
    {
      serializer.add("cmd", myCommand);
      if (!String.IsNullOrEmpty(myLabel)) serializer.add("label", myLabel);
    }

    //десериализует команду с json-объекта
    public virtual void unSerialize(JsonSerializer serializer)
    {
      // Unlike the other fields, the label has no default here. A missing label is treated by
      // _gotoLabel as not matching any real label.
      myLabel = serializer.getString("label");
    }

    //вызывает действия команды
    public virtual bool execute(Manuscript script, float deltaTime)
    {
      return true;
    }

    //очищает данные прошлого выполнения команды
    public virtual void clear()
    {
      
    }
  }
}
