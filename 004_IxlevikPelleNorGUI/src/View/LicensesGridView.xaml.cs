/*
 * Code-behind for a user control that shows FeatureViewModel rows in a DevExpress grid. It trims
 * the column header menu and wires the expand and collapse buttons to the grid's groups. It also
 * supplies a custom sort that orders rows by bundle type before their values, and fills each
 * filter popup with the distinct values of the visible rows. Grid selection is copied into each
 * row's IsChecked flag, and the last non-empty selection is kept in a static field so those rows
 * can be unchecked once nothing is selected.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Ixlevik.PelleNor.GUI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ixlevik.PelleNor.GUI.View
{
    /// <summary>
    /// Interaction logic for LicensesGridView.xaml
    /// </summary>
    public partial class LicensesGridView : UserControl
    {
        #region Constants
        /// <summary>
        /// The sort and filter handlers compare e.Column.Name against these strings; a column whose
        /// name is not listed here gets only the "(All)" entry in its filter popup.
        /// </summary>
        private const string PRODUCT_COLUMN = "Product";
        private const string PART_NUMBER_COLUMN = "PartNumber";
        private const string DESCRIPTION_COLUMN = "Description";
        private const string EXPIRY_DATE_COLUMN = "ExpiryDate";
        private const string MAINTENANCE_DATE_COLUMN = "MaintenanceDate";
        private const string QUANTITY_COLUMN = "Quantity";
        private const string ACTIVATION_CODE_COLUMN = "ActivationCode";
        #endregion

        /// <summary>
        /// Static, so it is shared by every instance of this control. It holds the row handles of
        /// the last non-empty selection and is left unchanged when the selection becomes empty.
        /// </summary>
        public static int[] _selectedRows;

        public LicensesGridView()
        {
            InitializeComponent();
            // Connects the search box to the table view so that its text filters the grid rows.
            view.SearchControl = searchControl;
        }

        private void TableView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            if (e.MenuType == GridMenuType.Column)
            {
                // These customizations run only for column header menus and remove the column
                // chooser and grouping entries from them.
                e.Customizations.Add(new RemoveBarItemAndLinkAction() { ItemName = "ItemColumnChooser" });
                e.Customizations.Add(new RemoveBarItemAndLinkAction() { ItemName = "ItemGroupColumn" });
                e.Customizations.Add(new RemoveBarItemAndLinkAction() { ItemName = "ItemGroupBox" });
            }
        }

        private void btExpandAll_ItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            licensesGrid.ExpandAllGroups();
        }

        private void btCollapseAll_ItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            licensesGrid.CollapseAllGroups();
        }

        /// <summary>
        /// Rows of equal bundle type compare by cell value; rows of different bundle type compare
        /// by the type alone, whatever the column holds.
        /// </summary>
        private void grid_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            FeatureViewModel _first = licensesGrid.GetRow(e.ListSourceRowIndex1) as FeatureViewModel;
            FeatureViewModel _second = licensesGrid.GetRow(e.ListSourceRowIndex2) as FeatureViewModel;

            //If both items are the same type(parent-parent, child-child, both not bundles) do the sorting.
            //Otherwise sort by type: not bundles goes first, then all parents, than all children.
            if (_first.Feature.BundleType == _second.Feature.BundleType)
            {
                // Quantity is compared as numbers: "9" against "10" gives -1 here, while a string
                // comparison would put "10" first. If either value fails to parse, e.Result is
                // left as it came in.
                if (string.Equals(e.Column.Name, QUANTITY_COLUMN))
                {
                    //If both rows are bundle childs then don't do the sorting(no sort)
                    if (_first.Feature.BundleType == eLicenseInfoBundleType.kBundleChild)
                    {
                        e.Result = 0;
                    }
                    else
                    {
                        int _intX, _intY;
                        if (int.TryParse((string)e.Value1, out _intX) && int.TryParse((string)e.Value2, out _intY))
                        {
                            e.Result = Comparer<int>.Default.Compare(_intX, _intY);
                        }
                    }
                }
                else
                {
                    // All other columns, including the date columns, are compared as plain
                    // strings.
                    e.Result = Comparer<string>.Default.Compare((string)e.Value1, (string)e.Value2);
                }
            }
            else
            {
                // Mixed bundle types are ordered by the numeric order of the enum, so rows of one
                // type stay together in every sort.
                if (_first.Feature.BundleType > _second.Feature.BundleType)
                {
                    e.Result = 1;
                }
                else
                {
                    e.Result = -1;
                }
            }

            // Setting Handled makes the grid use e.Result instead of its own comparison for this
            // pair of rows.
            e.Handled = true;
        }

        private void View_ShowFilterPopup(object sender, DevExpress.Xpf.Grid.FilterPopupEventArgs e)
        {
            if (licensesGrid == null)
            {
                return;
            }

            // The SortedSet drops duplicate values and keeps them in the default string order.
            // Only visible rows are read, so values hidden by other filters are left out of the
            // popup.
            SortedSet<string> _uniqueValues = new SortedSet<string>();
            List<object> _filterValues;

            for (int i = 0; i < licensesGrid.VisibleRowCount; i++)
            {
                FeatureViewModel _model = licensesGrid.GetRow(licensesGrid.GetRowHandleByVisibleIndex(i)) as FeatureViewModel;

                if (_model != null)
                {
                    switch (e.Column.Name)
                    {
                        case PRODUCT_COLUMN:
                            _uniqueValues.Add(_model.Feature.Product);
                            break;
                        case PART_NUMBER_COLUMN:
                            _uniqueValues.Add(_model.Feature.PartNumber);
                            break;
                        case DESCRIPTION_COLUMN:
                            _uniqueValues.Add(_model.Feature.Description);
                            break;
                        case EXPIRY_DATE_COLUMN:
                            _uniqueValues.Add(_model.Feature.LicenseExpiration);
                            break;
                        case MAINTENANCE_DATE_COLUMN:
                            _uniqueValues.Add(_model.Feature.MaintenanceExpiration);
                            break;
                        case QUANTITY_COLUMN:
                            _uniqueValues.Add(_model.Feature.Quantity);
                            break;
                        case ACTIVATION_CODE_COLUMN:
                            _uniqueValues.Add(_model.Feature.ActivationCode);
                            break;
                        default:
                            break;
                    }
                }
            }

            _filterValues = new List<object>();
            // The "(All)" item always comes first, with an empty CustomComboBoxItem as its edit
            // value.
            _filterValues.Add(new CustomComboBoxItem
            {
                DisplayValue = "(All)",
                EditValue = new CustomComboBoxItem()
            });

            foreach (string _value in _uniqueValues)
            {
                _filterValues.Add(new CustomComboBoxItem
                {
                    DisplayValue = _value,
                    EditValue = _value
                });
            }

            e.ComboBoxEdit.ItemsSource = _filterValues;
        }

        private void view_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // When rows are selected, each one with a non-negative handle is checked and the
            // handles are stored. Rows that are deselected while other rows remain selected are
            // not unchecked here.
            int[] _selected = licensesGrid.GetSelectedRowHandles();

            if (_selected != null && _selected.Length > 0)
            {
                _selectedRows = _selected;
                for (int i = 0; i < _selected.Length; i++)
                {
                    if (_selected[i] >= 0)
                    {
                        FeatureViewModel _model = licensesGrid.GetRow(_selected[i]) as FeatureViewModel;

                        if (_model != null)
                        {
                            _model.IsChecked = true;
                        }
                    }
                }
            }
            else
            {
                // Only when the selection becomes empty are the stored handles from the previous
                // selection unchecked.
                if (_selectedRows!= null)
                {
                    for (int i = 0; i < _selectedRows.Length; i++)
                    {
                        FeatureViewModel _model = licensesGrid.GetRow(_selectedRows[i]) as FeatureViewModel;

                        if (_model != null)
                        {
                            _model.IsChecked = false;
                        }
                    }
                }
            }
        }
    }
}
