namespace DalteNex.GuiUtil
{

/// <summary>
/// Marks a class whose [UserOption] members Options.Load registers and loads from the registry.
/// Implementers need a public constructor without arguments.
/// </summary>
public interface IOptionSet
{
}

}
