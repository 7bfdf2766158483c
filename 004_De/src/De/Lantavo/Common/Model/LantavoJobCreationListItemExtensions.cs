namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Walks a job's tree (job, file, page, area) from one of its nodes.
    /// </summary>
    public static class LantavoJobCreationListItemExtensions
    {
        /// <summary>
        /// The nearest node of a type above the node.
        /// </summary>
        /// <typeparam name="T">The type of the node looked for.</typeparam>
        /// <param name="item">The node to start from.</param>
        /// <param name="includeSelf">Whether the node itself counts.</param>
        /// <returns>The node, or null if there is none.</returns>
        public static T GetAncestor<T>(this ILantavoJobCreationListItem item, bool includeSelf)
            where T : class, ILantavoJobCreationListItem
        {
            var current = includeSelf ? item : Parent(item);
            while (current != null)
            {
                if (current is T found)
                {
                    return found;
                }

                current = Parent(current);
            }

            return null;
        }

        /// <summary>
        /// The first node of a type below the node, depth first in the tree's order.
        /// </summary>
        /// <typeparam name="T">The type of the node looked for.</typeparam>
        /// <param name="item">The node to start from.</param>
        /// <param name="includeSelf">Whether the node itself counts.</param>
        /// <returns>The node, or null if there is none.</returns>
        public static T GetFirstDescendant<T>(this ILantavoJobCreationListItem item, bool includeSelf)
            where T : class, ILantavoJobCreationListItem
        {
            if (item == null)
            {
                return null;
            }

            if (includeSelf && item is T self)
            {
                return self;
            }

            foreach (var child in Children(item))
            {
                var found = child.GetFirstDescendant<T>(true);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static ILantavoJobCreationListItem Parent(ILantavoJobCreationListItem item)
        {
            switch (item)
            {
                case LantavoJobArea area:
                    return area.JobPage;
                case LantavoJobPage page:
                    return page.JobFile;
                case LantavoJobFile file:
                    return file.JobItem;
                default:
                    return null;
            }
        }

        private static IEnumerable<ILantavoJobCreationListItem> Children(ILantavoJobCreationListItem item)
        {
            switch (item)
            {
                case LantavoJobItem jobItem:
                    return jobItem.JobFiles ?? Enumerable.Empty<ILantavoJobCreationListItem>();
                case LantavoJobFile file:
                    return file.JobPages ?? Enumerable.Empty<ILantavoJobCreationListItem>();
                case LantavoJobPage page:
                    return page.JobAreas ?? Enumerable.Empty<ILantavoJobCreationListItem>();
                default:
                    return Enumerable.Empty<ILantavoJobCreationListItem>();
            }
        }
    }
}
