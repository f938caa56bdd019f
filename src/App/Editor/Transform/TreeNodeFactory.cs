/*
 * Creates hierarchy rows from the "treenode" registry entry.
 */
using App.Coloring;
using ni.animation;
using ni.animation.mesh;
using ni.serialization;
using ni.utils.str;

namespace App.Editor.Transform
{
    public abstract class TreeNodeFactory : TreeNodeView
    {
        /// <summary>
        /// Builds a TreeNodeView from the "treenode" entry and sets its label text.
        /// </summary>
        public static TreeNodeView SetText(string text)
        {
            TreeNodeView treeNode = AnimatorRegistry.createFromJson<TreeNodeView>(
                str_treeNodeMA, false, false, null, null,
                null);

            treeNode.SetText(text);

            return treeNode;
        }

        public static readonly Str str_treeNodeMA = Str.create("treenode");
    }
}
