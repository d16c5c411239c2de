/*
 * Maps string tags to indexes in a WinForms ImageList, so each image or icon is added once and
 * found again by its tag. The lookup overloads that take a fetcher create and register the image
 * only when the tag is missing. The static helpers do this for shell folder icons and generic
 * document icons. The first image registered fixes the ImageSize of the whole list, and Dispose
 * releases the ImageList.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace ZenroNex.Browser {

public class TaggedImageList : IDisposable
   {
   public static readonly string GENERIC_DOCUMENT_TAG = "@generic_doc";
   public static readonly string FOLDER_OPENED_TAG    = "@folder_open";
   public static readonly string FOLDER_CLOSED_TAG    = "@folder_close";

   public delegate Icon  IconFetcher();
   public delegate Image ImageFetcher();

   public ImageList image_list
      {
      get
         {
         return _image_list;
         }
      }

   public int dpi
      {
      get
         {
         return _dpi;
         }
      }

   public TaggedImageList()
      : this(Device.Dpi.current_dpi)
      {
      }

   public TaggedImageList(int dpi)
      {
      // Tags are compared without case.
      tags        = DictUtil.create<int>(true, true);
      _image_list = new ImageList();
      _dpi        = dpi;
      }

   public int register(string tag, Image i)
      {
      return register(tag, i, i.Size);
      }

   public int register(string tag, Icon i)
      {
      return register(tag, i, new Size(i.Width, i.Height));
      }

   /// <summary>
   /// Returns -1 when the tag has not been registered.
   /// </summary>
   public int lookup(string tag)
      {
      int i;
      return tags.TryGetValue(tag, out i) ? i : -1;
      }

   public int lookup(string tag, ImageFetcher fetcher)
      {
      int i;
      if (!tags.TryGetValue(tag, out i))
         i = register(tag, fetcher());
      return i;
      }

   public int lookup(string tag, IconFetcher fetcher)
      {
      int i;
      if (!tags.TryGetValue(tag, out i))
         i = register(tag, fetcher());
      return i;
      }

   /// <summary>
   /// The tag depends only on opened and not on large, so whichever size is fetched first is the
   /// one stored for that tag.
   /// </summary>
   public static int lookup_folder(TaggedImageList list, bool opened, bool large)
      {
      return list.lookup(
         opened ? FOLDER_OPENED_TAG : FOLDER_CLOSED_TAG,
         delegate
            {
            return Shell.get_folder_icon_generic(opened ? Shell.FolderState.OPENED : Shell.FolderState.CLOSED, 
                                                 large ? Shell.IconSize.LARGE : Shell.IconSize.SMALL);
            }
         );
      }

   public static int lookup_generic_document(TaggedImageList list, bool large)
      {
      return list.lookup(
         GENERIC_DOCUMENT_TAG,
         delegate
            {
            return Shell.get_file_icon_generic(large ? Shell.IconSize.LARGE : Shell.IconSize.SMALL);
            }
         );
      }

   public void Dispose()
      {
      if (_image_list != null)
         {
         _image_list.Dispose();
         _image_list = null;
         }
      GC.SuppressFinalize(this);
      }

   /// <summary>
   /// The index is the count before the image is added, which is the new image's position; for
   /// example, the third image gets index 2. Registering a tag again points it at the new index.
   /// </summary>
   private int register<T>(string tag, T i, Size s)
      {
      int index = image_list.Images.Count;
      if (index == 0)
         image_list.ImageSize = s;
      if (i is Image)
         image_list.Images.Add(i as Image);
      else
         image_list.Images.Add(i as Icon);
      tags[tag] = index;
      return index;
      }

   private Dictionary<string, int> tags;
   private ImageList               _image_list;
   private int                     _dpi;
   }
}
