/*
 * Callbacks that let a prompt fetch a list of objects, add, edit and remove items, and get a
 * display string for each.
 */
using System.Collections;

namespace DalteNex.GuiUtil {
public interface IPromptObjectListController {

	IEnumerable GetObjectList();
	bool Add();
	bool Edit(object x);
	void Remove(object x);
	string GetDisplayString(object x);
}

}
