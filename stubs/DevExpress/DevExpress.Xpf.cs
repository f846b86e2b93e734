// Compile-only stand-in for the DevExpress WPF grid suite, a commercial control library that no
// package registry here serves. It lets 004's View/LicensesGridView (XAML and code-behind) build as
// written: it holds only the types and members that view uses, under the XAML namespaces it names.
// It is no part of the program and draws nothing: the grid shows no rows and raises none of its
// events here (WPF itself runs only on Windows); the row accessors read the bound items in order.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Editors
{
    /// <summary>The search box that filters a grid view's rows.</summary>
    public class SearchControl : Control
    {
    }

    /// <summary>The drop-down of a column's filter popup.</summary>
    public class ComboBoxEdit : Control
    {
        public IEnumerable ItemsSource { get; set; }
    }
}

namespace DevExpress.Xpf.Bars
{
    /// <summary>Takes the named item out of a menu that is about to show.</summary>
    public class RemoveBarItemAndLinkAction
    {
        public string ItemName { get; set; }
    }
}

namespace DevExpress.Xpf.Grid
{
    public enum GridSelectionMode { None, Row }
    public enum ColumnSortMode { Default, Custom }
    public enum FilterPopupMode { Default, List }
    public enum GridMenuType { Column }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);
    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);
    public delegate void FilterPopupEventHandler(object sender, FilterPopupEventArgs e);
    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    /// <summary>
    /// A grid of the items bound to ItemsSource; a row handle is the item's index, and here no row
    /// is grouped, hidden or selected.
    /// </summary>
    public class GridControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(GridControl));

        private readonly Collection<GridColumn> m_columns = new Collection<GridColumn>();

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public GridSelectionMode SelectionMode { get; set; }

        public Collection<GridColumn> Columns
        {
            get { return m_columns; }
        }

        public SelectionView View { get; set; }

        public event CustomColumnSortEventHandler CustomColumnSort;

        public int VisibleRowCount
        {
            get { return Items.Count; }
        }

        public object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < Items.Count ? Items[rowHandle] : null;
        }

        public int GetRowHandleByVisibleIndex(int visibleIndex)
        {
            return visibleIndex;
        }

        public int[] GetSelectedRowHandles()
        {
            return new int[0];
        }

        public void ExpandAllGroups()
        {
        }

        public void CollapseAllGroups()
        {
        }

        private IList Items
        {
            get { return ItemsSource as IList ?? new object[0]; }
        }
    }

    public class GridColumn : FrameworkContentElement
    {
        public string FieldName { get; set; }
        public object Header { get; set; }
        public ColumnSortMode SortMode { get; set; }
        public FilterPopupMode FilterPopupMode { get; set; }
    }

    /// <summary>The grid's view: its search box and the events of its menus, filters and selection.</summary>
    public class SelectionView : Control
    {
        public Editors.SearchControl SearchControl { get; set; }

        public event GridMenuEventHandler ShowGridMenu;
        public event FilterPopupEventHandler ShowFilterPopup;
        public event GridSelectionChangedEventHandler SelectionChanged;
    }

    public class CustomColumnSortEventArgs : EventArgs
    {
        public GridColumn Column { get; set; }
        public int ListSourceRowIndex1 { get; set; }
        public int ListSourceRowIndex2 { get; set; }
        public object Value1 { get; set; }
        public object Value2 { get; set; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }

    public class GridMenuEventArgs : EventArgs
    {
        private readonly Collection<Bars.RemoveBarItemAndLinkAction> m_customizations = new Collection<Bars.RemoveBarItemAndLinkAction>();

        public GridMenuType MenuType { get; set; }

        public Collection<Bars.RemoveBarItemAndLinkAction> Customizations
        {
            get { return m_customizations; }
        }
    }

    public class FilterPopupEventArgs : EventArgs
    {
        public GridColumn Column { get; set; }
        public Editors.ComboBoxEdit ComboBoxEdit { get; set; }
    }

    public class GridSelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>One entry of a filter drop-down: the text shown and the value it filters by.</summary>
    public class CustomComboBoxItem
    {
        public object DisplayValue { get; set; }
        public object EditValue { get; set; }
    }
}
