/*
 * Keeps a graph of values and wires click behaviour onto tree node views. LinkNodes builds the
 * graph from parent and child pairs. BindNodeView hooks a left click to highlight the clicked
 * button and then run a callback. The currentButton field ensures that only one button is
 * highlighted at a time. BindCheckBox makes a node's checkbox show or hide that node's children
 * and then lay out the window again.
 */
using App.Coloring;
using App.Processing;
using ni.algo.graph;
using ni.animation;
using ni.ui;
using ni.ui.controls;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace Animation2
{
    public class TreeControl<T0>
    {
        /// <summary>
        /// Adds both values to the graph and links the child node under the parent node.
        /// </summary>
        public void LinkNodes(T0 parent, T0 child)
        {
            Node<T0> parentNode = myDataTree.addNode(parent);
            Node<T0> childNode = myDataTree.addNode(child);

            parentNode.linkAsChild(childNode);
        }

        public Graph<T0> GetGraph() => myDataTree;

        /// <summary>
        /// Returns the value of node 0. TreeWindowBase.BuildTree treats that same node as the root.
        /// </summary>
        public T0 GetRootValue() => myDataTree.getNodes()[0].getValue();

        private readonly Graph<T0> myDataTree = new Graph<T0>();
        /// <summary>
        /// Holds the button highlighted most recently. It is null until the first click.
        /// </summary>
        private ButtonControl currentButton;

        // вешает лисТенеры на все
        // ноды дерева
        public void BindNodeView(TreeNodeView nodeView, ActionHandler voidDelegate)
        {
            nodeView.GetButton().setBubbleListener(EventDispatcher._leftClickEvent,
                delegate
                {
                    // The highlight runs before the callback, so the button already shows as
                    // selected when the handler runs.
                    HighlightButton(nodeView.GetButton());
                    voidDelegate();
                });
        }

        // сам обработчик
        private void HighlightButton(ButtonControl button)
        {
            // Puts the default tint back on the previously highlighted button before the new one
            // is tinted.
            if (currentButton != null)
            {
                currentButton.RGBT = RendererHolder.DefaultRGBT;
                currentButton.updateShader();
            }

            currentButton = button;
            currentButton.RGBT = myModeColor;
            currentButton.updateShader();
        }

        private static readonly Vector4 myModeColor = StringUtils.vector4ColorFromHex("598FBF");

        // Навешивает лисТенеры, которые прячут/показывают дочерние ноды
        public static void BindCheckBox(TreeWindowBase<T0> window, TreeNodeView nodeView)
        {
            CheckboxControl checkBox = nodeView.GetCheckBox();
            checkBox.setBubbleListener(EventDispatcher._leftClickEvent,
                delegate
                {
                    // The children are shown when the box is checked and hidden when it is
                    // unchecked. The window used is the parent window, or the tree window itself
                    // when no parent is set.
                    nodeView.SetChildrenVisible(checkBox.isChecked());
                    window.GetParentWindow().layout();
                    window.GetParentWindow().layout();
                });
        }
    }
}
