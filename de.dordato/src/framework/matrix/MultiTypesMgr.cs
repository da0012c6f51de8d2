using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using de.dordato.util;
using de.dordato.pm.core;

namespace de.dordato.framework.matrix
{
    /// <summary>
    /// Provides the tools to manage multiple types for each available Categories
    /// </summary>
    public class MultiTypesMgr
    {
        /// <summary>
        /// Holds a PmDataView per type for each category
        /// </summary>
        private Hashtable htPmDataViewsByCategoriesAndTypes = new Hashtable();

        /// <summary>
        /// Initializes a new instance of the MultiTypesMgr class.
        /// </summary>
        public MultiTypesMgr() { }

        /// <summary>
        /// Frees allocated resources.
        /// </summary>
        public void Dispose()
        {
            ClearPmDataViews();
        }

        /// <summary>
        /// Get or create a PmDataView for a specified category and associated type
        /// </summary>
        /// <param name="sCategory">category of the PmDataView to get or create</param>
        /// <param name="sType">type of device on which the dataview applies</param>
        /// <returns>PmDataView object</returns>
        public PmDataView GetOrCreatePmDataView(string sCategory, string sType)
        {
            // The outer table maps a category to an inner table that maps a device type to its
            // PmDataView; a missing category yields null from the Hashtable indexer, not an
            // exception.
            Hashtable htPmDataViewsByTypes =
                (Hashtable)htPmDataViewsByCategoriesAndTypes[sCategory];
            if (htPmDataViewsByTypes == null)
            {
                htPmDataViewsByTypes = new Hashtable();
                htPmDataViewsByCategoriesAndTypes[sCategory] = htPmDataViewsByTypes;
            }
            PmDataView myPmDataView = (PmDataView)htPmDataViewsByTypes[sType];
            // A view is created only once per category and type pair; later calls return the
            // cached instance, so a second call never reloads it.
            if (myPmDataView == null)
            {
                // create a private copy of the current PmDataView
                myPmDataView = MF.Services.PmDataViewForSetup.GetIsolatedClone();

                // exclude all other categories from the clone except the designated one to create
                string[] sCurrentPmDataViewCategories = myPmDataView.Categories;
                // Every category of the clone is excluded except the requested one; if the clone
                // does not list the requested category, all of its categories end up excluded.
                List<string> myExcludedCategories = new List<string>();
                myExcludedCategories.AddRange(sCurrentPmDataViewCategories);
                if (myExcludedCategories.Contains(sCategory))
                {
                    myExcludedCategories.Remove(sCategory);
                }
                myPmDataView.ExcludedCategories.AddRange(myExcludedCategories.ToArray()); // exclude all others

                // The name joins category and type with "=", so category "Axis" and type "T1" give
                // "Axis=T1".
                myPmDataView.PmDataViewName = sCategory + "=" + sType;

                // set the new type for this category and load it for the specified category
                myPmDataView.SetCurrentType(sCategory, sType);
                // The type must be set before loading, so the load reads data for the requested
                // type.
                myPmDataView.Load(sCategory);

                // The view is cached only after a successful load; if the clone or the load
                // throws, nothing is stored and the next call tries again.
                htPmDataViewsByTypes[sType] = myPmDataView;
            }
            return myPmDataView;
        }

        /// <summary>
        /// Returns the list of available dataviews as a FunctionList filled with dataview items
        /// </summary>
        public FunctionList AvailableDataViews
        {
            get
            {
                FunctionList myFunctionList = new FunctionList();
                List<NameValueList> resultList = new List<NameValueList>();
                // Lists one entry per cached category and type pair; the order follows the
                // Hashtable and is not fixed.
                foreach (string currentCategory in htPmDataViewsByCategoriesAndTypes.Keys)
                {
                    Hashtable htPmDataViewsForCategory =
                        (Hashtable)htPmDataViewsByCategoriesAndTypes[currentCategory];
                    if (htPmDataViewsForCategory != null)
                    {
                        foreach (string currentType in htPmDataViewsForCategory.Keys)
                        {
                            Function myPmDataViewFunction =
                                new Function("PmDataView", currentCategory, currentType);
                            myFunctionList.AddFunction(myPmDataViewFunction);
                        }
                    }
                }

                return myFunctionList;
            }
        }

        /// <summary>
        /// Checks if the MultiTypeMgr includes a PmDataView for a given category and type
        /// </summary>
        /// <param name="sCategory">category to check</param>
        /// <param name="sType">type of device on which the PmDataView applies</param>
        /// <returns>true if the PmDataView is available, otherwise false</returns>
        public bool IsDataViewAvailable(string sCategory, string sType)
        {
            bool bResult = false;
            Hashtable htPmDataViewsByTypes =
                (Hashtable)htPmDataViewsByCategoriesAndTypes[sCategory];
            if (htPmDataViewsByTypes != null)
            {
                // Only checks the cache; it never creates a view, unlike GetOrCreatePmDataView.
                bResult = htPmDataViewsByTypes.ContainsKey(sType);
            }
            return bResult;
        }

        /// <summary>
        /// Removes a specified PmDataView from the hash table
        /// </summary>
        /// <param name="sCategory">PmDataView category</param>
        /// <param name="sType">PmDataView for device type</param>
        public void RemovePmDataView(string sCategory, string sType)
        {
            Hashtable htPmDataViewsByTypes =
                (Hashtable)htPmDataViewsByCategoriesAndTypes[sCategory];
            if (htPmDataViewsByTypes != null)
            {
                PmDataView myPmDataView = (PmDataView)htPmDataViewsByTypes[sType];
                if (myPmDataView != null)
                {
                    // The name is cleared before the entry is dropped, the same step
                    // ClearPmDataViews takes for each view.
                    myPmDataView.PmDataViewName = null;
                    // An emptied category table stays in the outer table, so the category still
                    // shows up while iterating but yields no views.
                    htPmDataViewsByTypes.Remove(sType);
                    myPmDataView = null;
                    // Forces a full garbage collection on every removal, which can pause the
                    // calling thread.
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Clears the PmDataViews hash table, thus forcing the PmDataView to clean up.
        /// </summary>
        public void ClearPmDataViews()
        {
            // Names are cleared for every view before the outer table is emptied; Dispose relies
            // on this method.
            foreach (string category in htPmDataViewsByCategoriesAndTypes.Keys)
            {
                Hashtable htPmDataViewsByTypes = (Hashtable)htPmDataViewsByCategoriesAndTypes[category];
                foreach (string type in htPmDataViewsByTypes.Keys)
                {
                    PmDataView myPmDataView = (PmDataView)htPmDataViewsByTypes[type];
                    myPmDataView.PmDataViewName = null;
                }
            }
            htPmDataViewsByCategoriesAndTypes.Clear();
        }

        /// <summary>
        /// Loads all available dataviews
        /// </summary>
        public void LoadAll()
        {
            // Reloads every cached view, dropping any unsaved edits.
            foreach (string category in htPmDataViewsByCategoriesAndTypes.Keys)
            {
                Hashtable htPmDataViewsByTypes = (Hashtable)htPmDataViewsByCategoriesAndTypes[category];
                foreach (string type in htPmDataViewsByTypes.Keys)
                {
                    PmDataView myPmDataView = (PmDataView)htPmDataViewsByTypes[type];
                    myPmDataView.Load(category);
                }
            }
        }

        /// <summary>
        /// Saves all available dataviews
        /// </summary>
        public void SaveAll()
        {
            foreach (string category in htPmDataViewsByCategoriesAndTypes.Keys)
            {
                Hashtable htPmDataViewsByTypes = (Hashtable)htPmDataViewsByCategoriesAndTypes[category];
                foreach (string type in htPmDataViewsByTypes.Keys)
                {
                    PmDataView myPmDataView = (PmDataView)htPmDataViewsByTypes[type];
                    // Only views with changes for their own category are written, so unchanged
                    // views cost no save.
                    if (myPmDataView.IsDirty(category))
                    {
                        myPmDataView.Save(category);
                    }
                }
            }
        }

        /// <summary>
        /// Forces a log on the user for all available PmDataViews in the MultiTypesMgr
        /// </summary>
        /// <param name="sUserName">User name</param>
        /// <param name="nAccessLevel">User access level</param>
        public void LogOnUser(string sUserName, int nAccessLevel)
        {
            // Views created later do not receive this login; it reaches only the views cached at
            // the time of the call.
            foreach (string category in htPmDataViewsByCategoriesAndTypes.Keys)
            {
                Hashtable htPmDataViewsByTypes = (Hashtable)htPmDataViewsByCategoriesAndTypes[category];
                foreach (string type in htPmDataViewsByTypes.Keys)
                {
                    PmDataView myPmDataView = (PmDataView)htPmDataViewsByTypes[type];
                    myPmDataView.LogOnUser(sUserName, nAccessLevel);
                }
            }
        }
    }
}
