using ni.serialization;

namespace ni.manuscript.expressions
{
  //команда манускрипта: создается по имени команды (cmd), читается и пишется в json, выполняется скриптом
  public interface IManuscriptExpression : ISerializable
  {
    //имя команды, по которому фабрика манускрипта создает команду
    string getCommand();

    //метка команды для goto, null если ее нет
    string getLabel();

    //новый пустой экземпляр команды того же вида
    IManuscriptExpression create();

    //копия команды с ее данными
    IManuscriptExpression clone();

    //выполняет шаг команды; true, когда команда закончена и скрипт переходит к следующей
    bool execute(Manuscript script, float deltaTime);

    //очищает данные прошлого выполнения команды
    void clear();
  }
}
