using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;

using ZenroNex.Browser.Properties;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace ZenroNex.Browser
{
  //
  // BrowserView - an in-place control for browsing through a hierarchy of
  // classes that function as virtual directories, each containing other
  // virtual directories or other classes that represent leaf documents
  //

  public class BrowserView : TreeView
    {
      public delegate void         ImageHandler(object sender,  ImageArgs  e);
      public delegate void          ItemHandler(object sender,  ItemArgs   e);

      public static readonly string VIRT_ROOT_DIR  = Device.description;
      public static readonly string VIRT_ROOT_PATH = "\\";
      private static       string _refresh_title   = null;

    public class     ImageArgs : EventArgs
      {
        private TaggedImageList _image_list;

        public TaggedImageList image_list
          {
            get
              {
                return _image_list;
              }
          }

        public ImageArgs(TaggedImageList image_list)
          {
            _image_list = image_list;
          }
      }

    public class     ItemArgs  : EventArgs
      {
        private Item            _item;
        
        public  Item            item
          {
            get
              {
                return _item;
              }
          }

        public ItemArgs(Item x)
          {
            _item = x;
          }
      }

    public event   ImageHandler   image_precache;
    public event   ItemHandler    item_selected;

    public Item                   selected_item
      {
        get
          {
            // Mono forgets the selection with the handle, so a closed dialog answers from the
            // node kept when the handle went.
            return to_item(closed_node != null && !IsHandleCreated ? closed_node : SelectedNode);
          }
      }
    
    public ItemCache              item_cache
      {
        get
          {
            return _item_cache;
          }

        set
          {
            // Setting a cache rebuilds the whole tree from its roots; before the control has a
            // parent (and so its images), OnParentChanged does so.
            if (tagged_images == null)
              _item_cache = value;
            else
              install_item_cache(value);
          }
      }

    private ItemCache             _item_cache;
    private TaggedImageList       tagged_images;
    private TreeNode              closed_node;

    private System.ComponentModel.IContainer components = null;

    public BrowserView() : base()
      {
        SuspendLayout();

        InitializeComponent();

        _item_cache = null;
        tagged_images = null;

        ResumeLayout();
      }

    protected override void OnParentChanged(EventArgs e)
      {
        base.OnParentChanged(e);

        // The image list must exist before the cache is installed, because add_item looks up icons
        // in it. Each parent change rebuilds the images and the tree, from a new default cache if
        // no client has set one.
        tagged_images = get_common_images();

        ImageList     = tagged_images.image_list;
        
        install_item_cache(_item_cache != null ? _item_cache : get_default_item_cache());
      }

    //
    // Factory methods
    //

    public static Context           get_default_context()
      {
        return new Context();
      }

    public static IEnumerable<Item> get_default_roots(Context c)
      {
        // The default hierarchy has a single virtual root directory at the backslash path.
        Item root = new NamedDirItem(VIRT_ROOT_DIR, VIRT_ROOT_PATH, c);

        return new Item[]{root};
      }

    public static IEnumerable<Item> get_default_roots()
      {
        return get_default_roots(get_default_context());
      }

    public static ItemCache         get_default_item_cache()
      {
        return new ItemCache(get_default_roots);
      }

    //
    // Support for the virtual directory tree context menu
    //

    private static string           refresh_title
      {
        get
          {
            // The title is loaded once and shared by all instances.
            if (_refresh_title == null)
              {
                ResourceManagerJSON rm = new ResourceManagerJSON(typeof(BrowserView));

                _refresh_title = rm["item.refresh"];
              }

            return _refresh_title;
          }
      }

    public MenuItem                 new_refresh_item()
      {
        MenuItem item = new MenuItem();

        item.Text  = refresh_title;
        item.Click += refresh_click;

        return item;
      }

    private void                    refresh_click(object sender, EventArgs e)
      {
        // The cache is purged before repopulating, so the roots are rebuilt from fresh data.
        // populate_roots clears the selection, and clients are then told that nothing is selected
        // with a null item.
        item_cache.purge();

        populate_roots();

        on_item_selected(null);
      }

    //
    // Initial population of the tree - keeping in mind that "lazy loading" means
    // focus on top level nodes that contain very little information; going into
    // those nodes will get more detailed
    //

    private  TaggedImageList         get_common_images()
      {
        //
        // base off the DPI of the window system
        //
        ImageUtil loader = new ImageUtilDPIAware(Resources.ResourceManager);

        //
        // interesting image objects
        //
        TaggedImageList list  = new TaggedImageList();

        list.register(TaggedImageList.FOLDER_CLOSED_TAG,    loader.load_image("folderclose"))   ;
        list.register(TaggedImageList.FOLDER_OPENED_TAG,    loader.load_image("folderopen"))    ;
        list.register(TaggedImageList.GENERIC_DOCUMENT_TAG, Shell.get_file_icon_generic(Shell.IconSize.SMALL));

        //
        // inform the client of the new image list
        //

        on_image_precache(list);

        return list;
      }

    private void                     install_item_cache(ItemCache x)
      {
        _item_cache        = x;

        populate_roots();
      }

    private void                     populate_roots()
      {
         SelectedNode =  null;

        populate_dir(Nodes,  item_cache.roots);
      }

    private void                     populate_dir(TreeNodeCollection nodes, IEnumerable<Item> items)
      {
        Cursor saved_cursor        = Cursor.Current;
        Cursor.Current             = Cursors.WaitCursor;

        // Clearing also removes the placeholder. BeginUpdate/EndUpdate keep the tree from
        // redrawing once per added node.
        this.BeginUpdate();

        nodes.Clear();
        
        foreach (Item item in items)
          add_item(nodes, item);

        this.EndUpdate();
        
        Cursor.Current             = saved_cursor;
      }

    private void                     add_item(TreeNodeCollection nodes, Item item)
      {
        int        image_index     = item.get_icon(tagged_images);
        TreeNode      tree_item     = new TreeNode(item.get_display_name());

        //
        // don't retrieve the contents of any subdirectories: "lazy loading"
        // this can be a performance problem for file system directories: what
        // if the path leads to a larger number of subdirectories with lots of
        // content?
        //
        // instead, add a the place-holding tree item to the current item: (this means
        // the parent directory will show the +/- button next to it); then during the
        // expand timeframe, replace the entries of the current node with the children
        // of the selected item
        //

        if (item is IEnumerable<Item>)
                  {

                    //
                    // the current item is a directory: default to the UI
                    // being a closed directory for right now
                    //
                    
                    image_index            = tagged_images.lookup(TaggedImageList.FOLDER_CLOSED_TAG);

                    //
                    // fill in this dummy element so the main +/- button appears
                    //

                    TreeNode dummy_item    = new TreeNode();

                    dummy_item.Tag         = null;

                    tree_item .Nodes.Add(dummy_item);
                  }
        
        tree_item .ImageIndex              = image_index;
        // Using the same index for both states means selecting a node does not change its icon.
        tree_item .SelectedImageIndex      = image_index;

        tree_item .Tag                     = item;

        //
        // everything in place: add the new tree node to the current tree collection
        //

        nodes.Add(tree_item);
      }

    //
    // on-demand lazy populate of expanding node
    //

    private void                     populate_node_if_needed(TreeNode n)
      {
        IEnumerable<Item> children = n.Tag as IEnumerable<Item>;

        // A directory that has not been loaded yet holds exactly one placeholder child whose Tag
        // is null. Real children always carry their Item, and a loaded empty directory has no
        // children, so neither is loaded again.
        if (children != null && n.Nodes.Count == 1 && n.Nodes[0].Tag == null)
          {

            populate_dir(n.Nodes,  children);

          }
      }

    //
    // handle tree node events
    //

    protected override void          OnBeforeExpand(TreeViewCancelEventArgs e)
      {
        //
        // fill in the expanded tree node
        //

        // Children are loaded before the base call, so BeforeExpand subscribers see the filled
        // node. The node stays loaded even if a subscriber cancels the expand.
        populate_node_if_needed(e.Node);

        //
        // back to work as usual
        //

        base.OnBeforeExpand(e);
      }

    protected override void          OnAfterExpand(TreeViewEventArgs e)
      {
        int icon_open  = tagged_images.lookup(TaggedImageList.FOLDER_OPENED_TAG);

        e.Node.ImageIndex         = icon_open;
        e.Node.SelectedImageIndex = icon_open;

        base.OnAfterExpand(e);
      }

    protected override void          OnAfterCollapse(TreeViewEventArgs e)
      {
        int icon_close = tagged_images.lookup(TaggedImageList.FOLDER_CLOSED_TAG);

        e.Node.ImageIndex         = icon_close;
        e.Node.SelectedImageIndex = icon_close;

        base.OnAfterCollapse(e);
      }

    protected override void          OnAfterSelect(TreeViewEventArgs e)
      {
        base.OnAfterSelect(e);

        on_item_selected(e.Node);
      }

    //
    // notify the client to update the document icons - do this to allow for dynamic
    // icon sizing according to the form layout
    //

    private void                     on_image_precache(TaggedImageList list)
      {
        // Copying the event to a local means a handler that unsubscribes between the null check
        // and the call cannot cause a null invocation.
        ImageHandler handler = image_precache;

        if (handler != null)
          {
            //
            // let the client in on the action...
            //

            handler(this, new ImageArgs(list));
          }
      }

    private void                     on_item_selected(TreeNode n)
      {
        ItemHandler handler = item_selected;

        if (handler != null)
          {
            //
            // let the client in on the action...
            //

            handler(this, new ItemArgs(to_item(n)));
          }
      }

    /////////

    private static Item             to_item(TreeNode n)
      {
        // Returns null both for no node and for a placeholder node, whose Tag is null.
        return n == null ?  null : n.Tag as Item;
      }

    public bool                     select_path(VirtualPath path)
      {
        if (path != null)
          {

            // The trail holds one child index per level, starting at the root collection. Each
            // intermediate node is loaded before its children are indexed, so the next index
            // refers to real items rather than the placeholder.
            int[]        crumb = item_cache.find_closest_breadcrumb_trail(path);

            if (crumb != null)
              {

                TreeNodeCollection   coll = Nodes;

                for (int i = 0; i < crumb.Length - 1; i++)
                  {
                    TreeNode          n   = coll[crumb[i]];

                    populate_node_if_needed(n);

                    coll               = n.Nodes;
                  }

                SelectedNode           = coll[crumb[crumb.Length - 1]];

                // The closest trail may stop at an ancestor. In that case the ancestor stays
                // selected, but the result is false, because it is true only when the selected
                // item's path equals the requested one.
                return path.equals(selected_item.get_path());
              }
          }

        return false;
      }

    protected override void          OnHandleDestroyed(EventArgs e)
      {
        closed_node = SelectedNode;

        base.OnHandleDestroyed(e);
      }

    protected override void Dispose(bool disposing)
      {
        if (disposing && components != null)
          {
            components.Dispose();
          }
        base.Dispose(disposing);
      }

    #region Component Designer generated code
    
    private void InitializeComponent()
      {
        SuspendLayout();
        ResumeLayout(false);
      }

    #endregion
  }
}
