namespace Microsoft.Office.Tools
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Excel CustomTaskPaneCollection interface implements a collection class that allows you to create and manage one or more instances of the Excel task pane.
    /// </summary>
    [Guid("c3a84bf1-e95b-4d23-952d-59e35673958e")]
    [System.Reflection.DefaultMember("Item")]
    [TypeIdentifier]
    [ComImport]
    public interface CustomTaskPaneCollection : System.Collections.Generic.IEnumerable<Microsoft.Office.Tools.CustomTaskPane>, System.Collections.IEnumerable, System.IDisposable
    {
        
        /// <summary>
        /// Because the type carries TypeIdentifier and ComImport, it is matched to the host's
        /// interface by its Guid, and calls reach members by slot in declaration order. Inserting
        /// or reordering members here shifts the later slots and makes calls land on the wrong
        /// method.
        /// </summary>
        void BeginInit();
        
        /// <summary>
        /// No InterfaceType attribute is given, so this interface defaults to dual. Factory, by
        /// contrast, is IUnknown-only and can be called only through its vtable, never by name.
        /// </summary>
        void EndInit();
    }

    /// <summary>
    /// The Excel Factory interface implements a factory class that allows you to create various components
    /// </summary>
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("857D6117-1E7B-422B-A9E3-F907304C709A")]
    [TypeIdentifier()]
    [ComImport()]
    public interface Factory
    {
        
        /// <summary>
        /// This function returns a RibbonFactory class that allows you to create Ribbon Extensibility managers
        /// </summary>
        /// <returns>The RibbonFactory instance</returns>
        Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory();
        
        /// <summary>
        /// This function returns a CustomTaskPaneCollection class that allows you to create and manage one or more instances of the Excel task pane
        /// </summary>
        /// <param name="serviceProvider">An IServiceProvider of the document</param>
        /// <param name="hostItemProvider">An IHostItemProvider of the document</param>
        /// <param name="primaryCookie">A string used for generating identifiers</param>
        /// <param name="identifier">A string used for generating identifiers</param>
        /// <param name="containerComponent">The *Customization* instance</param>
        /// <returns>A Collection of Excel Task Pane</returns>
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(System.IServiceProvider serviceProvider, IHostItemProvider hostItemProvider, string primaryCookie, string identifier, object containerComponent);

        /// <summary>
        /// This function returns a SmartTagCollection class that allows you to create and manage one or more instances of the Excel SmartTags
        /// </summary>
        /// <param name="serviceProvider">An IServiceProvider of the document</param>
        /// <param name="hostItemProvider">An IHostItemProvider of the document</param>
        /// <param name="primaryCookie">A string used for generating identifiers</param>
        /// <param name="identifier">A string used for generating identifiers</param>
        /// <param name="containerComponent">The *Customization* instance</param>
        /// <returns>A Collection of Excel SmartTags</returns>
        SmartTagCollection CreateSmartTagCollection(System.IServiceProvider serviceProvider, 
            IHostItemProvider hostItemProvider, 
            string primaryCookie, string identifier, object containerComponent);
    }

    /// <summary>
    /// The Excel SmartTagCollection interface implements a collection class that allows you to create and manage one or more instances of the Excel SmartTags
    /// </summary>
    [Guid("30a90086-8c89-4e19-8299-47765d808408")]
    [System.Reflection.DefaultMember("Item")]
    [TypeIdentifier]
    [ComImport]
    public interface SmartTagCollection : System.Collections.IEnumerable, System.IDisposable
    {
        
        /// <summary>
        /// Unlike the task-pane collection, this extends only the non-generic IEnumerable, so
        /// enumerating it yields object and each item needs a cast.
        /// </summary>
        void BeginInit();
        
        /// <summary>
        /// As with the task-pane collection, these members take their slots in declaration order,
        /// so keep them in this order.
        /// </summary>
        void EndInit();
    }
}
