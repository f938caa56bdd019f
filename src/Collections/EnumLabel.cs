/*
 * Pairs an enum name, given at construction, with a separate string value.
 */
namespace Collections {
  public class EnumLabel {
    public string value = "Second";
    public string enumName = "<NOT SET>";

    public EnumLabel(string name) {
      enumName = name;
    }
  }
}
