/*
 * Defines the data types behind a tree of queries. QueryTreeItem is the common base and carries a
 * category id that starts at -1. QueryListItem adds a query's name, description and id.
 * QueryCategoryItem holds a child collection typed as the base class, so categories can contain
 * both queries and further categories. QueryTreeViewModel copies a flat list of top-level items
 * into an observable collection for binding. CategoryData and CategoryNodeContent are plain
 * holders for category fields.
 */
using DesktopCore;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Windows;
using UserMonitorGUI.ProjectPages.MenuPages;

namespace AdminMonitor
{
    using System.Collections.ObjectModel;
    using System.Windows.Controls;

    namespace MainPages
    {
        internal class CategoryData
        {
            public int category_id;
            public string name;
            public string description;

            public CategoryData(int category_id,
                string name,
                string description) {
                this.category_id = category_id;
                this.name = name;
                this.description = description;
            }
        }

        public class QueryTreeItem
        {
            public int category_id = -1;
        }

        public class QueryListItem : QueryTreeItem
        {
            public string QueryName { get; set; }
            public string QueryDescr { get; set; }
            public int query_id = -1;
        }

        public class QueryCategoryItem : QueryTreeItem
        {
            public string CategoryName { get; set; }
            /// <summary>
            /// Typed as QueryTreeItem so the tree can nest categories to any depth.
            /// </summary>
            public ObservableCollection<QueryTreeItem> Items { get; set; }

            public QueryCategoryItem()
            {
                Items = new ObservableCollection<QueryTreeItem>();
            }
        }

        public class QueryTreeViewModel : BindableBase
        {
            public ObservableCollection<QueryTreeItem> TreeItems { get; set; }
            public QueryTreeViewModel(List<QueryTreeItem> Items)
            {
                // The list is copied into the collection, so later changes to the caller's list do
                // not reach TreeItems.
                TreeItems = new ObservableCollection<QueryTreeItem>(Items);
            }
        }

        internal class CategoryNodeContent
        {
            public string CategoryName { get; set; }
        }
    }
}
