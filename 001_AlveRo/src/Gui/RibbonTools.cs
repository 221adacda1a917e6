using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;


namespace AlveRo.Gui
{
    public class RibbonTools
    {
        public RibbonTools()
        {
        }

        #region Merge RIbbons

        /// <summary>
        /// Merge the content of a mainRibbon with the content of an auxilary Ribbon
        /// </summary>
        /// <param name="mainRibbon">Destination Ribbon</param>
        /// <param name="auxRibbon">Source Ribbon</param>
        /// <returns></returns>
        public static bool MergeRibbons(Ribbon mainRibbon, Ribbon auxRibbon)
        {
            if (mainRibbon == null || auxRibbon == null)
                return false;

            // Filtering uses the auxiliary ribbon's Tag as the application name. It applies only
            // to the main ribbon's existing items, before any auxiliary items are moved in.
            FilterRibbon(mainRibbon, auxRibbon.Tag);

            // Move the tabs items in the main ribbon
            int i = 0;
            for (; i < auxRibbon.Items.Count; i++)
            {
                // Remove the ribbon items from the auxilary ribbon
                object ribbonItem = auxRibbon.Items[i];
                // Each item must be removed from the source before it is added, because a WPF
                // element cannot have two logical parents. With the i-- the loop always takes
                // index 0 until the source is empty.
                auxRibbon.Items.RemoveAt(i);
                i--;

                // Add the items in the main ribbon
                AddItemInRibbon(mainRibbon, ribbonItem);
            }

            // Move the quick access items
            RibbonQuickAccessToolBar mainToolbar = mainRibbon.QuickAccessToolBar;
            // The ref parameter lets the merge create a toolbar when the main ribbon has none. The
            // result is assigned back afterwards.
            MergeRibbonQuickAccessToolbars(ref mainToolbar, auxRibbon.QuickAccessToolBar);
            mainRibbon.QuickAccessToolBar = mainToolbar;
            
            // Move the application Menu items
            RibbonApplicationMenu mainApplicationMenu = mainRibbon.ApplicationMenu;
            MergeRibbonApplicationMenu(ref mainApplicationMenu, auxRibbon.ApplicationMenu);
            mainRibbon.ApplicationMenu = mainApplicationMenu;

            // Ordering runs after all merges, so tabs and groups coming from either ribbon are
            // sorted together.
            OrderRibbon(mainRibbon);
            RibbonGroupCollapseVerification(mainRibbon);
            return true;
        }

        /// <summary>
        /// Merge the content of a main ribbon tab with the content of an auxiliary ribbon tab
        /// </summary>
        /// <param name="mainTab">Destination ribbon tab</param>
        /// <param name="auxTab">Source ribbon tab</param>
        /// <returns></returns>
        public static bool MergeRibbonTabs(RibbonTab mainTab, RibbonTab auxTab)
        {
            if (mainTab == null || auxTab == null)
                return false;

            // Move the ribbon groups from the auxilary tabs to the main tab
            int i = 0;
            // Same drain pattern as MergeRibbons: remove at index 0 and re-add, leaving auxTab
            // empty.
            for (; i < auxTab.Items.Count; i++)
            {
                object aux = auxTab.Items[i];
                auxTab.Items.RemoveAt(i);
                i--;

                AddItemInRibbonTab(mainTab, aux);
            }

            return true;
        }

        /// <summary>
        /// Merge the content of a main ribbon group with the content of an aux ribbon group.
        /// NOTE : Multi-ribbon merge not supported
        /// </summary>
        /// <param name="mainGroup">Destination ribbon group</param>
        /// <param name="auxGroup">Source ribbon group</param>
        /// <returns></returns>
        public static bool MergeRibbonGroups(RibbonGroup mainGroup, RibbonGroup auxGroup)
        {
            if (mainGroup == null || auxGroup == null)
                return false;

            // Move the items from the auxilary group to the main group
            int i = 0;
            // Items are appended as-is, so a nested group with the same name is not merged again.
            for (; i < auxGroup.Items.Count; i++)
            {
                object auxItem = auxGroup.Items[i];
                auxGroup.Items.RemoveAt(i);
                i--;

                mainGroup.Items.Add(auxItem);
            }

            return true;
        }

        /// <summary>
        /// Merge the content of a mainToolbar with the items of the auxilary toolbar
        /// </summary>
        /// <param name="mainToolbar">Destination ribbon quickaccesstool</param>
        /// <param name="auxToolbar">Source ribbon quickaccesstool</param>
        /// <returns></returns>
        public static bool MergeRibbonQuickAccessToolbars(ref RibbonQuickAccessToolBar mainToolbar, RibbonQuickAccessToolBar auxToolbar)
        {
            if (auxToolbar == null || auxToolbar.Items.Count == 0)
                return true;

            if (mainToolbar == null)
                mainToolbar = new RibbonQuickAccessToolBar();

            int i = 0; 
            for(; i<auxToolbar.Items.Count; i++)
            {
                object auxItem = auxToolbar.Items[i];

                //Remove the item from the auxilary toolabr and add it to the main toolbar
                auxToolbar.Items.RemoveAt(i);
                i--;
                mainToolbar.Items.Add(auxItem);
            }

            return true;
        }

        /// <summary>
        /// Merge the content of a mainApplicationMenu with the items of the auxilary applicationMenu
        /// </summary>
        /// <param name="mainApplicationMenu">Destination Ribbon Application Menu</param>
        /// <param name="auxApplicationMenu">Source Ribbon Application Menu</param>
        /// <returns></returns>
        public static bool MergeRibbonApplicationMenu(ref RibbonApplicationMenu mainApplicationMenu, RibbonApplicationMenu auxApplicationMenu)
        {
            if (auxApplicationMenu == null || auxApplicationMenu.Items.Count == 0)
                return true;

            if (mainApplicationMenu == null)
                mainApplicationMenu = new RibbonApplicationMenu();

            int i=0;
            for (; i < auxApplicationMenu.Items.Count; i++)
            {
                object auxItem = auxApplicationMenu.Items[i];

                //Remove the item from the auxilary ApplicationMenu and add it to the main ApplicationMenu
                auxApplicationMenu.Items.RemoveAt(i);
                i--;
                mainApplicationMenu.Items.Add(auxItem);
            }

            return true;
        }

        /// <summary>
        /// Add an item in the Ribbon.
        /// </summary>
        /// <param name="ribbon"></param>
        /// <param name="ribbonItem"></param>
        /// <returns></returns>
        public static bool AddItemInRibbon(Ribbon ribbon, object ribbonItem)
        {
            if (ribbon == null || ribbonItem == null)
                return false;

            // Exact type match, so RibbonTab subclasses are appended as new tabs instead of being
            // merged by header.
            if (ribbonItem.GetType() == typeof(RibbonTab))
            {
                RibbonTab ribbonTab = (RibbonTab)ribbonItem;
                return AddRibbonTab(ribbon, ribbonTab);
            }
            else
            {
                // Add the items in the main ribbon
                ribbon.Items.Add(ribbonItem);
                return true;
            }
        }

        /// <summary>
        /// Add an item in the RibbonTab
        /// </summary>
        /// <param name="ribbonTab"></param>
        /// <param name="ribbonItem"></param>
        /// <returns></returns>
        public static bool AddItemInRibbonTab(RibbonTab ribbonTab, object ribbonItem)
        {
            if (ribbonTab == null || ribbonItem == null)
                return false;

            if (ribbonItem is RibbonGroup)
            {
                RibbonGroup ribbonGroup = (RibbonGroup)ribbonItem;
                return AddRibbonGroup(ribbonTab, ribbonGroup);
            }
            else
            {
                ribbonTab.Items.Add(ribbonItem);
                return true;
            }
        }

        /// <summary>
        /// Add a whole tab in the main ribbon or if a similar tab exist, (name of header checked)
        /// </summary>
        /// <param name="ribbon"></param>
        /// <param name="ribbonTab"></param>
        /// <returns></returns>
        public static bool AddRibbonTab(Ribbon ribbon, RibbonTab ribbonTab)
        {
            if (ribbon == null || ribbonTab == null)
                return false;

            string tabName = string.Empty;
            if (ribbonTab.Header != null)
                tabName = ribbonTab.Header.ToString();

            // Tabs match on Header.ToString() with an ordinal, case-sensitive comparison. Two tabs
            // without a header match each other.
            RibbonTab mTab = GetRibbonTab(ribbon, tabName);
            if (mTab == null)
            {
                // Add the tab to the main ribbon
                ribbon.Items.Add(ribbonTab);
            }
            else
            {
                // Merge the ribbonTab with the existing tab
                return MergeRibbonTabs(mTab, ribbonTab);
            }

            // Returns false even though the tab was added. Only the merge path reports true.
            return false;
        }
        
        /// <summary>
        /// Add a whole Ribbon group inside the ribbon Tab or if the same group already exist it will merge the two
        /// </summary>
        /// <param name="ribbonTab"></param>
        /// <param name="ribbonGroup"></param>
        /// <returns></returns>
        public static bool AddRibbonGroup(RibbonTab ribbonTab, RibbonGroup ribbonGroup)
        {
            if (ribbonTab == null || ribbonGroup == null)
                return false;

            string groupName = string.Empty;
            if (ribbonGroup.Header != null)
                groupName = GetRibbonGroupName(ribbonGroup);

            // Both sides are named by GetRibbonGroupName, so a group whose header is a Grid is
            // matched by its TextBlock text.
            RibbonGroup mGroup = GetRibbonGroup(ribbonTab, groupName);
            // Add the new group to the ribbon tab
            if (mGroup == null)
            {
                ribbonTab.Items.Add(ribbonGroup);
               
                //We need to resize the ribbon group and be sure the Enchanted Header is fit for that
                if (ribbonGroup is GrRibbonGroup)
                {
                    GrRibbonGroup grRibbonGroup = (GrRibbonGroup)ribbonGroup;
                    // The group also resizes whenever the tab does, because a tab resize does not
                    // always change the group's own size.
                    ribbonTab.SizeChanged += grRibbonGroup.GrRibbonGroup_SizeChanged;
                }
            }
            else
            {
              return MergeRibbonGroups(mGroup, ribbonGroup);
            }


            return false;
        }

        #endregion



        #region Search Methods

        /// <summary>
        /// Search in a Main Ribbon a Tab Name
        /// </summary>
        /// <param name="ribbon">Ribbon to search in</param>
        /// <param name="tabName">Tab Name to search</param>
        /// <returns></returns>
        public static RibbonTab GetRibbonTab(Ribbon ribbon, string tabName)
        {
            if (ribbon == null)
                return null;

            for (int i = 0; i < ribbon.Items.Count; i++)
            {
                if (ribbon.Items[i].GetType() == typeof(RibbonTab))
                {
                    RibbonTab tab = (RibbonTab)ribbon.Items[i];

                    string mainTabName = string.Empty;
                    if (tab.Header != null)
                        mainTabName = tab.Header.ToString();
                    
                    if(string.IsNullOrEmpty(tabName) && string.IsNullOrEmpty(mainTabName))
                        return tab;

                    if(!string.IsNullOrEmpty(tabName) &&tabName.Equals(mainTabName))
                        return tab;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Search in a RibbonTab the RibbonGroup provided.
        /// </summary>
        /// <param name="ribbonTab">Tab to search the group in</param>
        /// <param name="groupName">Name of the Group to search</param>
        /// <returns></returns>
        public static RibbonGroup GetRibbonGroup(RibbonTab ribbonTab, string groupName)
        {
            if (ribbonTab == null)
                return null;

            for (int i = 0; i < ribbonTab.Items.Count; i++)
            {
                if (ribbonTab.Items[i] is RibbonGroup)
                {
                    RibbonGroup ribbonGroup = (RibbonGroup)ribbonTab.Items[i];
                    string ribbonGroupName = GetRibbonGroupName(ribbonGroup);

                    if (string.IsNullOrEmpty(groupName) && string.IsNullOrEmpty(ribbonGroupName))
                        return ribbonGroup;

                    if (!string.IsNullOrEmpty(groupName) && groupName.Equals(ribbonGroupName))
                        return ribbonGroup;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Get the group name if present in the Header or a Grid
        /// </summary>
        /// <param name="ribbonGroup">Object to search the name in</param>
        /// <returns></returns>
        private static string GetRibbonGroupName(RibbonGroup ribbonGroup)
        {
            // A null group or header yields "Dummy", so it never counts as empty when searching
            // for an unnamed group.
            if (ribbonGroup == null || ribbonGroup.Header == null)
                return "Dummy";

            if (ribbonGroup.Header.GetType() == typeof(Grid))
            {
                Grid gridHeader = (Grid)ribbonGroup.Header;
                // The first TextBlock child (exact type) supplies the name. Without one,
                // Grid.ToString() is used.
                foreach (object gridChildren in gridHeader.Children)
                {
                    if (gridChildren.GetType() != typeof(TextBlock))
                        continue;

                    TextBlock textBlock = (TextBlock)gridChildren;
                    return textBlock.Text;
                }
            }
            return ribbonGroup.Header.ToString();
        }

        #endregion

        #region Welvidex RibbonFilter

        /// <summary>
        /// A Tag that is not a string means no application filter, so every application-restricted
        /// item is removed. Tabs left empty after filtering are removed too.
        /// </summary>
        public static void FilterRibbon(Ribbon ribbon, object ribbonTag)
        {
            string ApplicationFilter = null;
            if(ribbonTag != null && ribbonTag.GetType() == typeof(string))
              ApplicationFilter = (string) ribbonTag;

            for (int i = 0; i < ribbon.Items.Count; i ++)
            {
                object ribbonItem = ribbon.Items[i];
                if (ribbonItem == null || ribbonItem.GetType() != typeof(RibbonTab))
                    continue;

                RibbonTab ribbonTab = (RibbonTab)ribbonItem;
                if (RemoveItem(ribbonTab.Tag, ApplicationFilter))
                {
                    ribbon.Items.RemoveAt(i);
                    i--;
                    continue;
                }
               
                FilterRibbonTab(ribbonTab, ApplicationFilter);
                if (ribbonTab.Items.Count == 0)
                {
                    ribbon.Items.RemoveAt(i);
                    i--;
                }
            }
        }

        public static void  FilterRibbonTab(RibbonTab ribbonTab, string AppName)
        {
            for(int i=0; i< ribbonTab.Items.Count; i++)
            {
                object ribbonGroupItem = ribbonTab.Items[i];

                if (ribbonGroupItem == null || ribbonGroupItem is RibbonGroup == false)
                    continue;

                RibbonGroup ribbonGroup = (RibbonGroup)ribbonGroupItem;
                if (RemoveItem(ribbonGroup.Tag, AppName))
                {
                    ribbonTab.Items.RemoveAt(i);
                    i--;
                    continue;
                }

              
                FilterRibbonGroup(ribbonGroup, AppName);
                // Groups emptied by item filtering are dropped, which can in turn empty the tab.
                if (ribbonGroup.Items.Count == 0)
                {
                    ribbonTab.Items.RemoveAt(i);
                    i--;
                }
            }
        }
       
        public static void FilterRibbonGroup(RibbonGroup ribbonGroup, string AppName)
        {
            for (int i = 0; i < ribbonGroup.Items.Count; i++)
            {
                object ribbonItem = ribbonGroup.Items[i];
                if (ribbonItem == null)
                    continue;

                // Only these exact control types are filtered. Other items, including subclasses,
                // always stay.
                if (ribbonItem.GetType() != typeof(RibbonButton) &&
                    ribbonItem.GetType() != typeof(RibbonSplitButton) &&
                    ribbonItem.GetType() != typeof(RibbonToggleButton) &&
                    ribbonItem.GetType() != typeof(RibbonControlGroup))
                    continue;

                FrameworkElement ribbonElement = (FrameworkElement)ribbonItem;
                if (RemoveItem(ribbonElement.Tag, AppName))
                {
                    ribbonGroup.Items.RemoveAt(i);
                    i--;
                    continue;
                }
            }
        }
       
        #endregion

        #region Welvidex Custom Tags

        /// <summary>
        /// Returns true when the tag lists applications and RibbonAppName is not among them.
        /// Untagged items are always kept.
        /// </summary>
        public static bool RemoveItem(object ObjectTag, string RibbonAppName)
        {
            List<string> customApplicationNeedTab = GetCustomAppFilter(ObjectTag);
            if (customApplicationNeedTab == null || customApplicationNeedTab.Count == 0)
                return false;

            // If the main AppName is not set, items restricted to given applications are removed.
            if (string.IsNullOrEmpty(RibbonAppName))
                return true;

            // If the AppName is not in the List the item should be removed
            return !customApplicationNeedTab.Contains(RibbonAppName);
        }

        #region Ribbon order

        /// <summary>
        /// Arrange ribbon tabs in a given order
        /// </summary>
        /// <param name="ribbon"></param>
        public static void OrderRibbon(Ribbon ribbon)
        {
            if (ribbon == null)
                return;

            // Arrange ribbon tabs in a given order
            for (int i = 0; i < ribbon.Items.Count; i++)
            {
                object ribbonItem = ribbon.Items[i];
                if (ribbonItem == null || ribbonItem.GetType() != typeof(RibbonTab))
                    continue;

                RibbonTab mTab = (RibbonTab)ribbonItem;
                int customIndex = GetCustomTabIndex(mTab.Tag);
                if (customIndex == 9999)
                    continue;

                int nCounter = 0;
                for (int j = i + 1 + nCounter; j < ribbon.Items.Count; j++)
                {
                    object nextRibbonItem = ribbon.Items[j];
                    if (nextRibbonItem == null || nextRibbonItem.GetType() != typeof(RibbonTab))
                        continue;

                    RibbonTab mTab2 = (RibbonTab)nextRibbonItem;
                    int customIndex2 = GetCustomTabIndex(mTab2.Tag);
                    if (customIndex2 >= customIndex)
                        continue;

                    ribbon.Items.RemoveAt(j);
                    // Insertion at i + nCounter puts earlier-found smaller tabs ahead of
                    // later-found ones. For example, indices 5,3,1 become 3,1,5 after one pass,
                    // and the revisit then yields 1,3,5.
                    ribbon.Items.Insert(i + nCounter, mTab2);
                    nCounter++;
                }
                if (nCounter > 0)
                    i--;

            }

            // Arrange ribbon groups in a given order (custom tag)
            for (int i = 0; i < ribbon.Items.Count; i++)
            {
                object ribbonItem = ribbon.Items[i];
                if (ribbonItem == null || ribbonItem.GetType() != typeof(RibbonTab))
                    continue;

                RibbonTab ribbonTab = (RibbonTab)ribbonItem;
                OrderRibbonTab(ribbonTab);
            }
        }
        
        /// <summary>
        /// Arrange ribbon groups in a given order
        /// </summary>
        /// <param name="ribbonTab"></param>
        public static void OrderRibbonTab(RibbonTab ribbonTab)
        {
            if (ribbonTab == null)
                return;

            // Arrange ribbon tabs in a given order
            for (int i = 0; i < ribbonTab.Items.Count; i++)
            {
                object ribbonItem = ribbonTab.Items[i];
                if (ribbonItem == null || ribbonItem is RibbonGroup == false)
                    continue;

                RibbonGroup mGroup = (RibbonGroup)ribbonItem;
                int customIndex = GetCustomTabIndex(mGroup.Tag);
                if (customIndex == 9999)
                    continue;

                int nCounter = 0;
                for (int j = i + 1 + nCounter; j < ribbonTab.Items.Count; j++)
                {
                    object nextRibbonItem = ribbonTab.Items[j];
                    if (nextRibbonItem == null || nextRibbonItem is RibbonGroup == false)
                        continue;

                    RibbonGroup mGroup2 = (RibbonGroup)nextRibbonItem;
                    int customIndex2 = GetCustomTabIndex(mGroup2.Tag);
                    if (customIndex2 >= customIndex)
                        continue;

                    ribbonTab.Items.RemoveAt(j);
                    ribbonTab.Items.Insert(i + nCounter, mGroup2);
                    nCounter++;
                }
                if (nCounter > 0)
                    i--;

            }


            // Arrange ribbon groups in a given order (custom tag)
            for (int i = 0; i < ribbonTab.Items.Count; i++)
            {
                object ribbonItem = ribbonTab.Items[i];
                if (ribbonItem == null || ribbonItem is RibbonGroup == false)
                    continue;

                RibbonGroup ribbonGroup = (RibbonGroup)ribbonItem;
                OrderRibbonGroup(ribbonGroup);
            }
        }

        /// <summary>
        /// Arrange ribbon groups in a given order
        /// </summary>
        /// <param name="ribbonGroup"></param>
        public static void OrderRibbonGroup(RibbonGroup ribbonGroup)
        {
            if (ribbonGroup == null)
                return;

            // Arrange ribbon tabs in a given order
            for (int i = 0; i < ribbonGroup.Items.Count; i++)
            {
                object ribbonItem = ribbonGroup.Items[i];
                if (ribbonItem == null || ribbonItem is FrameworkElement == false)
                    continue;

                FrameworkElement mTabGroup = (FrameworkElement)ribbonItem;
                int customIndex = GetCustomTabIndex(mTabGroup.Tag);
                if (customIndex == 9999)
                    continue;

                int nCounter = 0;
                for (int j = i + 1 + nCounter; j < ribbonGroup.Items.Count; j++)
                {
                    object nextRibbonItem = ribbonGroup.Items[j];
                    if (nextRibbonItem == null || nextRibbonItem is FrameworkElement == false)
                        continue;

                    FrameworkElement mTabGroup2 = (FrameworkElement)nextRibbonItem;
                    int customIndex2 = GetCustomTabIndex(mTabGroup2.Tag);
                    if (customIndex2 >= customIndex)
                        continue;

                    ribbonGroup.Items.RemoveAt(j);
                    ribbonGroup.Items.Insert(i + nCounter, mTabGroup2);
                    nCounter++;
                }

                if (nCounter > 0)
                    i--;
            }
        }

        /// <summary>
        /// Read the custom index from the tag (9999 when there is none)
        /// </summary>
        /// <param name="customTag"></param>
        /// <returns></returns>
        public static int GetCustomTabIndex(object customTag)
        {
            // Tags look like "Index:3-App:A,B". Segments are split on '-' and pairs on ':'. A
            // missing or malformed index gives 9999, which sorts last.
            int index = 9999;

            if (customTag == null || customTag.GetType() != typeof(string))
                return index;

            string customTagString = (string)customTag;
            if (!customTagString.Contains("Index"))
                return index;

            string[] customTagData = customTagString.Split('-');
            if (customTagData == null)
                return index;

            for (int i = 0; i < customTagData.Length; i++)
            {
                if (!customTagData[i].StartsWith("Index"))
                    continue;

                string[] customTagAppInfo = customTagData[i].Split(':');
                // A first Index segment without exactly one ':' ends the search with 9999. A
                // non-numeric value moves on to later segments.
                if (customTagAppInfo == null || customTagAppInfo.Length != 2)
                    return index;

                try
                {
                    index = Convert.ToInt32(customTagAppInfo[1]);
                }
                catch (Exception)
                {
                    continue;
                }

                return index;

            }

            return index;
        }

        /// <summary>
        /// Read the CustomAppFilter from the tag  and check if we need this 
        /// item to be visible (return false) or not (return true)
        /// </summary>
        /// <param name="customTag"></param>
        /// <returns></returns>
        public static List<string> GetCustomAppFilter(object customTag)
        {
            // Check if it is valid custom tag string
            if (customTag == null || customTag.GetType() != typeof(string))
                return null;

            string customTagString = (string)customTag;
            // Returns the comma-separated names of the first App segment, untrimmed. For example,
            // "App:A, B" yields "A" and " B", so name matching is exact.
            if (!customTagString.Contains("App"))
                return null;
         
            string[] customTagData = customTagString.Split('-');
            if (customTagData == null)
                return null;

            for (int i = 0; i < customTagData.Length; i++)
            {
                if (!customTagData[i].StartsWith("App"))
                    continue;

                // Data looks like this Name : GrAdmin, GrQuantity, GrMetal etc
                string[] customTagAppInfo = customTagData[i].Split(':');
                if (customTagAppInfo == null || customTagAppInfo.Length != 2)
                    return null;

                // Separate the application name in an array 
                string[] customTagApplication = customTagAppInfo[1].Split(',');
                if (customTagApplication != null)
                    return customTagApplication.ToList();
                return null;
            }

            return null;
        }

        #endregion


        /// <summary>
        /// Numbers visible buttons in StackPanels from 1 to 9. After every nine it cycles suffixes
        /// "", "0", "X", "Y", then stays at "Z", so keytips repeat once past "Z".
        /// </summary>
        public static void UpdateKeyTips(RibbonGroup ribbonGroup, string Prefix)
        {
            if (ribbonGroup == null)
                return;

            int nGroupNumber = 1;
            string keytipLetter = string.Empty;

            foreach (object panelSelected in ribbonGroup.Items)
            {
                if (panelSelected == null || panelSelected.GetType() != typeof(StackPanel))
                    continue;

                StackPanel panel = (StackPanel)panelSelected;
                
                foreach (object children in panel.Children)
                {
                    if (children == null || children.GetType() != typeof(RibbonButton))
                        continue;

                    RibbonButton ribbonButton = (RibbonButton)children;
                    // Hidden buttons lose their keytip and do not consume a number.
                    ribbonButton.KeyTip = null;

                    if (panel.Visibility == Visibility.Visible && ribbonButton.Visibility == Visibility.Visible)
                    {
                        if (string.IsNullOrEmpty(Prefix))
                            ribbonButton.KeyTip = nGroupNumber++.ToString() + keytipLetter;
                        else
                            ribbonButton.KeyTip = Prefix + nGroupNumber++.ToString() + keytipLetter;
                    }

                    // Checked after every button. Since hidden buttons do not advance the number,
                    // a rollover cannot be skipped.
                    if (nGroupNumber == 10) // after 9 we start with letters [0-Z]
                    {
                        nGroupNumber = 1;
                        keytipLetter = string.IsNullOrEmpty(keytipLetter) ? "0"
                            : keytipLetter.Equals("0") ? "X"
                            : keytipLetter.Equals("X") ? "Y" : "Z";
                    }
                }
            }
        }
        #endregion


        #region Private methods

        /// <summary>
        /// Add a non-collapsed size definition to the ribbon groups that hold a single item
        /// </summary>
        /// <param name="mainRibbon"></param>
        private static void RibbonGroupCollapseVerification(Ribbon mainRibbon)
        {
            // Size definition that keeps the ribbonGroup expanded
            RibbonGroupSizeDefinition groupBase = new RibbonGroupSizeDefinition();
            // One definition instance is shared by all matching groups.
            groupBase.IsCollapsed = false;


            for (int j = 0; j < mainRibbon.Items.Count; j++)
            {
                RibbonTab tab = mainRibbon.Items[j] as RibbonTab;
                if (tab != null)
                {
                    for (int i = 0; i < tab.Items.Count; i++)
                    {
                        RibbonGroup ribbonGroup = tab.Items[i] as RibbonGroup;
                        if (ribbonGroup != null)
                        {
                            // Must be only one item in the group to apply sizeDefinition
                            if (ribbonGroup.Items.Count == 1)
                            {
                                // Apply only if the item is not a control group
                                object firstItem = ribbonGroup.Items[0];
                                if (firstItem is RibbonControlGroup == false)
                                  ribbonGroup.GroupSizeDefinitions.Add(groupBase);
                            }
                        }
                    }
                }

            }



        }
        #endregion

    }

}
