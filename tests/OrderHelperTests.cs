/*
 * Checks that a cart item holding a serialized print item survives BinaryFormatter round trips
 * with its file names, folder names and data intact, and with its data and count lists of equal
 * length.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using OrderHelper;
using Xunit;

namespace jalvivik.tests
{
    public class OrderHelperTests
    {
        // L1: the uploader packs a print item inside a cart item with BinaryFormatter.
        [Fact]
        public void CartHoldingPrintItemRoundTripsWithListsAligned()
        {
            var print = new PhotoPrintItem();
            print.InsertFileData(new byte[] { 1, 2 }, "a.jpg", "5寸-2");
            print.InsertFileData(new byte[] { 3 }, "b.jpg", "6寸-1");
            var f = new BinaryFormatter();
            var ms = new MemoryStream();
            f.Serialize(ms, print);
            var cart = new ShoppingCartItem();
            cart.DevolopNumberList.Add(3);
            // One count was added before this single data entry, so both lists hold one element.
            cart.InsertFileData(ms.ToArray(), "");
            var packed = new MemoryStream();
            f.Serialize(packed, cart);

            // Serialize leaves the stream at its end, so reading starts again from 0.
            packed.Position = 0;
            var back = (ShoppingCartItem)f.Deserialize(packed);
            Assert.Equal(2, back.ItemType);
            Assert.Equal(back.ImageData.Count, back.DevolopNumberList.Count);
            // The inner bytes are themselves a serialized print item and deserialize on their own.
            var inner = (PhotoPrintItem)f.Deserialize(new MemoryStream(back.ImageData[0]));
            Assert.Equal(1, inner.ItemType);
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, inner.ImageFileNames);
            Assert.Equal(new[] { "5寸-2", "6寸-1" }, inner.UnzipFolderName);
            Assert.Equal(new byte[] { 3 }, inner.ImageData[1]);
        }
    }
}
