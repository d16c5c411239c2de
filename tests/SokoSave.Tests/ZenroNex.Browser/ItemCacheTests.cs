/*
 * Tests ItemCache browsing over a temporary tree that holds a folder, plain files and a zip
 * archive. The zip classifier makes the archive a browsable folder, and the extension filter hides
 * files other than .xsb and .zip until filtering is turned off. The tests cover listing, path
 * lookup, breadcrumb trails, sibling enumeration and cache purging. xUnit builds a new instance
 * for each test, so each test gets its own tree, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZenroNex.Browser;
using ZenroNex.Core;

namespace SokoSave.Tests.Browser
{
    public class ItemCacheTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each test instance its own root folder.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "itemcache-" + Guid.NewGuid().ToString("N"));

        // root: sub/c.xsb, a.xsb, b.txt, pack.zip (p1.xsb, readme.txt, dir/p2.xsb, dir/deep/p3.xsb)
        public ItemCacheTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "sub", "c.xsb"), "c");
            File.WriteAllText(Path.Combine(root, "a.xsb"), "a");
            File.WriteAllText(Path.Combine(root, "b.txt"), "b");
            // Each zip entry holds its own name as content, so reading p1.xsb later returns
            // "p1.xsb".
            using (ZipOutputStream z = new ZipOutputStream(File.Create(Path.Combine(root, "pack.zip"))))
                foreach (string name in new[] { "p1.xsb", "readme.txt", "dir/p2.xsb", "dir/deep/p3.xsb" })
                {
                    z.PutNextEntry(new ZipEntry(name));
                    byte[] b = System.Text.Encoding.ASCII.GetBytes(name);
                    z.Write(b, 0, b.Length);
                }
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        ItemCache create_cache()
        {
            // The filter lists ".XSB" in upper case yet admits a.xsb, so it is expected to match
            // extensions without regard to case.
            return new ItemCache(c => new Item[] { new NamedDirItem("Test", root, c) },
                new PathClassifier[] { new ZipPathClassifier() }, new ExtensionFilter(new[] { ".XSB", ".zip" }));
        }

        static string[] names(IEnumerable<Item> items)
        {
            return items.Select(x => x.get_display_name()).ToArray();
        }

        VirtualPath member(string entry)
        {
            return new ZipDirItemBase.EntryPath(new FilePath(Path.Combine(root, "pack.zip")), entry);
        }

        [Fact]
        public void folders_list_classified_and_filtered_items()
        {
            ItemCache cache = create_cache();
            IEnumerable<Item> top = (IEnumerable<Item>)cache.roots.Single();
            // b.txt is filtered out, and the sub folder is listed before the files.
            Assert.Equal(new[] { "sub", "a.xsb", "pack.zip" }, names(top));
            Assert.IsType<DirItem>(top.First());
            IEnumerable<Item> zip = Assert.IsType<ZipDirItem>(top.Last());
            // Inside the zip, entry paths become folders: "dir" comes before p1.xsb, and
            // readme.txt is filtered out.
            Assert.Equal(new[] { "dir", "p1.xsb" }, names(zip));
            Assert.Equal(new[] { "deep", "p2.xsb" }, names((IEnumerable<Item>)zip.First()));
            FileItem p1 = Assert.IsType<FileItem>(zip.Last());
            using (StreamReader r = new StreamReader(p1.path.open_read()))
                Assert.Equal("p1.xsb", r.ReadToEnd());

            // With filtering off, the roots are read again and the .txt files appear, both on disk
            // and inside the zip.
            cache.set_filtered(false);
            top = (IEnumerable<Item>)cache.roots.Single();
            Assert.Equal(new[] { "sub", "a.xsb", "b.txt", "pack.zip" }, names(top));
            Assert.Equal(new[] { "dir", "p1.xsb", "readme.txt" }, names((IEnumerable<Item>)top.Last()));
        }

        [Fact]
        public void find_siblings_and_breadcrumbs_resolve_unbrowsed_paths()
        {
            ItemCache cache = create_cache();
            VirtualPath p3 = member("dir/deep/p3.xsb");
            Item found = cache.find(p3);
            Assert.True(p3.equals(found.get_path()));
            // Each number is a child index along the path. Root 0, pack.zip is at index 2 under
            // the root, dir is at index 0, deep is at index 0 and p3.xsb is at index 0. None of
            // these had been browsed before the call.
            Assert.Equal(new[] { 0, 2, 0, 0, 0 }, cache.find_closest_breadcrumb_trail(p3));
            // A missing file stops the trail at its folder; a path outside every root gives none.
            Assert.Equal(new[] { 0, 0 }, cache.find_closest_breadcrumb_trail(new FilePath(Path.Combine(root, "sub", "gone.xsb"))));
            Assert.Null(cache.find(new FilePath(Path.Combine(root, "sub", "gone.xsb"))));
            Assert.Null(cache.find_closest_breadcrumb_trail(new FilePath(Path.GetTempPath())));

            VirtualPath a = new FilePath(Path.Combine(root, "a.xsb"));
            // a.xsb is followed only by pack.zip, so the enumerator yields exactly one item.
            IEnumerator<Item> e = cache.siblings_forward(a);
            Assert.True(e.MoveNext());
            Assert.IsType<ZipDirItem>(e.Current);
            Assert.False(e.MoveNext());
            // Going backward from dir/p2.xsb, the previous item in dir is the folder "deep".
            e = cache.siblings_backward(member("dir/p2.xsb"));
            Assert.True(e.MoveNext());
            Assert.Equal("deep", e.Current.get_display_name());
            // For a path that does not exist, the result is null rather than an empty enumerator.
            Assert.Null(cache.siblings_forward(member("dir/none.xsb")));
        }

        [Fact]
        public void purge_drops_cached_items_and_purge_unrelated_keeps_the_trail()
        {
            ItemCache cache = create_cache();
            EnumerableItem top = (EnumerableItem)cache.roots.Single();
            // Enumerating the root, the zip and sub fills their child caches, so the purge results
            // below can be observed.
            List<Item> children = top.ToList();
            EnumerableItem sub = (EnumerableItem)children[0], zip = (EnumerableItem)children[2];
            zip.ToList();
            sub.ToList();

            // Items on the trail to sub/c.xsb (the root and sub) keep their cache; the zip, which
            // is off that trail, loses it.
            cache.purge_unrelated(new FilePath(Path.Combine(root, "sub", "c.xsb")));
            Assert.True(top.is_cached());
            Assert.True(sub.is_cached());
            Assert.False(zip.is_cached());

            // purge rebuilds the roots as new, uncached objects.
            cache.purge();
            EnumerableItem fresh = (EnumerableItem)cache.roots.Single();
            Assert.NotSame(top, fresh);
            Assert.False(fresh.is_cached());
        }
    }
}
