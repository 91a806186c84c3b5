/*
 * Marks a field or property as a user option with an optional title and description;
 * SecretAttribute marks one whose stored value Option seals and keeps in a separate registry key.
 */
using System;

namespace DalteNex.GuiUtil
{

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class UserOptionAttribute : Attribute
{
	public string Title;
	public string Description;

	public UserOptionAttribute() {}

	public UserOptionAttribute(string title)
	{
		Title = title;
	}

	public UserOptionAttribute(string title, string description)
	{
		Title = title;
		Description = description;
	}
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public sealed class SecretAttribute : Attribute
{
	public SecretAttribute() {}
}

}
