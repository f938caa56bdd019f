/*
 * A base window that shows the graph of its TreeControl as nested TreeNodeView rows.
 * onObjectCreated creates the TreeControl and finds the content container, so it must run before
 * subclasses fill the graph and call BuildTree. BuildTree takes node 0 as the root, places its row
 * in the content container and walks the children depth first. Subclasses supply the label text
 * through OnItemSelected(Node) and the click reaction through OnItemClicked.
 */
using ni.algo.graph;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.alignment;
using ni.utils.str;
using UnityEngine;
using App.Processing;
using Animation2;
using App.Editor.Transform;
using Events;

namespace App.Coloring
{
    public abstract class TreeWindowBase<T0> : MeshAnimator
    {
        protected static readonly Str str_treeWindowName = Str.create("baseobject.treewindow");

        protected TreeControl<T0> myTreeControl;
        private BaseObject myContentContainer;
        private BaseObject myParentWindow;

        [System.Runtime.CompilerServices.SpecialName]
        public BaseObject GetParentWindow()
        {
            // Falls back to this window when no parent window is set. BindCheckBox lays out
            // whatever this returns.
            return myParentWindow == null ? this : myParentWindow;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetParentWindow(BaseObject parentWindow)
        {
            myParentWindow = parentWindow;
        }

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            name = "TreeWindow";
            myTreeControl = new TreeControl<T0>();
            LayoutContainer content = findChildByNameAndTypeDeep<LayoutContainer>("content");

            MeshAnimator windowLabelAnimator =
                findChildByNameAndTypeDeep<MeshAnimator>("backandtext");

            TextObjectTMP windowLabel =
                windowLabelAnimator.findChildByNameAndTypeDeep<TextObjectTMP>("text");

            windowLabel.setText("Иерархия", "");

            myContentContainer = content.getContent();
        }

        public abstract void OnItemSelected(T0 value);

        /// <summary>
        /// Provides the label text for a node's row when the tree is built.
        /// </summary>
        protected abstract string OnItemSelected(Node<T0> node);

        protected abstract void OnItemClicked(T0 value);

        // без рекурсии не обойдешься
        public void BuildTree()
        {
            Graph<T0> tree = myTreeControl.GetGraph();
            // An empty graph is logged as an error and nothing is built.
            if (tree.getNodesCount() == 0)
            {
                GameContext.GetLogger(LogLevel.error)?.Log(
                    "red", "Ошибка. Пустое дерево данных");
                return;
            }

            Node<T0> root = tree.getNode(0);

            // обертка для своего имени
            TreeNodeView treeNode = TreeNodeFactory.SetText(OnItemSelected(root));

            // навешиваем лисТенеры
            TreeControl<T0>.BindCheckBox(this, treeNode);

            // The delegate captures root, so a click reports the root's value.
            myTreeControl.BindNodeView(treeNode,
                delegate { OnItemClicked(root.getValue()); });

            // добавляем компоненту к своему родителю
            myContentContainer.addLayout(
                new LeftTopLayout(treeNode, myContentContainer,
                    Anchor.LEFT_TOP, 0, 0));
            myContentContainer.addChild(treeNode);

            // рекуррсия, помогай
            BuildSubTree(root, treeNode);
        }

        /// <summary>
        /// Adds a row for each child of the node, binds its checkbox and click handler, then
        /// descends into that child. The links are expected to form a tree.
        /// </summary>
        private void BuildSubTree(Node<T0> node, TreeNodeView nodeView)
        {
            IIndexedCollection<Node<T0>> children =
                node.getChildren();

            for (int i = 0; i < children.GetCount(); i++)
            {
                Node<T0> childNode = children.GetItem(i);

                TreeNodeView childView = nodeView.AddChildNode(OnItemSelected(childNode));

                TreeControl<T0>.BindCheckBox(this, childView);
                // childNode is a new local on each pass, so each delegate reports its own node's
                // value.
                myTreeControl.BindNodeView(childView,
                    delegate { OnItemClicked(childNode.getValue()); });

                BuildSubTree(children.GetItem(i), childView);
            }
        }

        public TreeControl<T0> GetTreeControl()
        {
            return myTreeControl;
        }
    }
}
