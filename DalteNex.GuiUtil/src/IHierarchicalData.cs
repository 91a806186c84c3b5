using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace DalteNex.GuiUtil {
public interface ITreeNode {
	string					Title			{get;}
	string					FullPath		{get;}
	ITreeNodeFlags			Flags			{get;}
	Image					Icon			{get;}
	ICollection				Children		{get;}
}

/// <summary>
/// Bit flags that can be combined; each value is a distinct power of two, except Expandable,
/// which is another name for CanHaveChildren.
/// </summary>
[Flags] public enum ITreeNodeFlags {
	CanHaveChildren		= 1,
	DefaultExpanded		= 2,
	Uncheckable			= 4,
	TabularChildren		= 8,
	SupportsPath		= 16,
	Expandable			= CanHaveChildren,
}

/// <summary>
/// Allows a node in a heterogenious tree to be presented in a uniform grid format.
/// </summary>
public interface ITreeNodeRow : ITreeNode {
	/// <summary>
	/// Called to generate the uniform appearing grid of items to be inserted in an artificial
	/// "show list" table.
	/// </summary>
	object[] GetTableRowData();
}

}
