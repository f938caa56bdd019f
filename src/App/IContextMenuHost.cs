/*
 * Declares the calls a host uses to show, hide, update and dismiss a context menu for a base
 * object.
 */
using b = ni.game.based.BaseObject;
using i = ni.ui.controls.ContextMenuControl;

namespace App
{
    public interface IContextMenuHost
    {
        void Show(b baseObject, i contextMenu);
        void Hide();
        void update();
        bool CanOpenFor(b baseObject);
        void Dismiss();
    }
}
