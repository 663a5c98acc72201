using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PRILATO.Common.Wpf
{
    /// <summary>
    /// TreeView extensions.
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Finds the container of the specific item.
        /// </summary>
        /// <param name="treeView">
        /// The tree view.
        /// </param>
        /// <param name="item">
        /// The item to be found.
        /// </param>
        /// <returns>
        /// The container of the item.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TreeViewItem ContainerFromItem(this TreeView treeView, object item)
        {
            // The generator of the tree itself knows only the top-level items, so a nested item
            // returns null here and the nested search below takes over.
            var container = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(item);
            if (container != null)
            {
                return container;
            }

            // Only containers already generated are searched. Items inside collapsed or
            // virtualised branches are never reached, so the result can still be null.
            return treeView.ContainerFromItem(treeView.ItemContainerGenerator, treeView.Items, item);
        }

        /// <summary>
        /// Finds the container of the item recursively.
        /// </summary>
        /// <param name="parentItemContainerGenerator">
        /// The parent item container generator.
        /// </param>
        /// <param name="itemCollection">
        /// The item collection.
        /// </param>
        /// <param name="item">
        /// The item to be found.
        /// </param>
        /// <returns>
        /// The container of the item.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TreeViewItem ContainerFromItem(
            this TreeView treeView, ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, object item)
        {
            // The search is depth-first and returns the first match. If one item object appears in
            // several branches, the earliest generated branch wins.
            foreach (var childItem in itemCollection)
            {
                var childContainer = (TreeViewItem)parentItemContainerGenerator.ContainerFromItem(childItem);
                // A child with no generated container is skipped along with its whole subtree.
                // This is not treated as an error.
                if (childContainer == null)
                {
                    continue;
                }

                // Each node's direct children are checked before its subtree is searched.
                var container = (TreeViewItem)childContainer.ItemContainerGenerator.ContainerFromItem(item);
                if (container != null)
                {
                    return container;
                }

                var childContainerChild = treeView.ContainerFromItem(
                    childContainer.ItemContainerGenerator, childContainer.Items, item);
                if (childContainerChild != null)
                {
                    return childContainerChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the item of the container.
        /// </summary>
        /// <param name="treeView">
        /// The tree view.
        /// </param>
        /// <param name="container">
        /// The container.
        /// </param>
        /// <returns>
        /// The item of the container.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object ItemFromContainer(this TreeView treeView, TreeViewItem container)
        {
            var item = treeView.ItemContainerGenerator.ItemFromContainer(container);
            // The generator returns DependencyProperty.UnsetValue, not null, for a container it
            // does not own, so both values mean "not found here".
            if (item != null && item != DependencyProperty.UnsetValue)
            {
                return item;
            }

            return treeView.ItemFromContainer(treeView.ItemContainerGenerator, treeView.Items, container);
        }

        /// <summary>
        /// Finds the item of the container recursively.
        /// </summary>
        /// <param name="treeView">
        /// The tree view.
        /// </param>
        /// <param name="parentItemContainerGenerator">
        /// The parent item container generator.
        /// </param>
        /// <param name="itemCollection">
        /// The item collection.
        /// </param>
        /// <param name="container">
        /// The container to be found.
        /// </param>
        /// <returns>
        /// The item of the container.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object ItemFromContainer(
            this TreeView treeView, ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, TreeViewItem container)
        {
            foreach (var childItem in itemCollection)
            {
                var childContainer = (TreeViewItem)parentItemContainerGenerator.ContainerFromItem(childItem);
                if (childContainer == null)
                {
                    continue;
                }

                var item = childContainer.ItemContainerGenerator.ItemFromContainer(container);
                if (item != null && item != DependencyProperty.UnsetValue)
                {
                    return item;
                }

                var childContainerChild = treeView.ItemFromContainer(
                    childContainer.ItemContainerGenerator, childContainer.Items, container);
                // The nested search signals "not found" with null only. It never returns
                // UnsetValue, so a null check is enough.
                if (childContainerChild != null)
                {
                    return childContainerChild;
                }
            }

            return null;
        }
    }
}
