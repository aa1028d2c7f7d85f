/*
 * Models serializable order items that keep each file's bytes and name in parallel lists and tag
 * each kind of item with an ItemType code. Subclasses set that code in their constructors, and
 * photo prints also record a folder name per file. Adding files through InsertFileData keeps the
 * lists aligned by index.
 */
using System.Collections.Generic;

namespace OrderHelper
{


	[System.Serializable]
	public class BaseOrderItem
	{
		public int ItemType { get; set; }
		//base infomation
		private List<byte[]> imageData = new List<byte[]>();
		public List<byte[]> ImageData {  get { return imageData; }  }

		private List<string> imageFileNames = new List<string>();
		public List<string> ImageFileNames { get { return imageFileNames; } set { imageFileNames = value; } }

		public string ProductSttingInfo { get; set; }

		public string PrintRequirt { get; set; }

		public BaseOrderItem() { }

		public virtual void InitOrderFile(string FolderName)
		{

		}

		public virtual void InsertFileData(byte[] data, string filename)
		{
			// Both lists are replaced together when the byte list is null, so a file's bytes and
			// its name still share the same index.
			if (imageData == null)
			{
				imageData = new List<byte[]>();
				imageFileNames = new List<string>();
			}

			imageData.Add(data);
			imageFileNames.Add(filename);
		}

	}



	[System.Serializable]
	public class ShoppingCartItem : BaseOrderItem
	{
		private List<int> devolopNumberList = new List<int>();
		public List<int> DevolopNumberList { get { return devolopNumberList; } set { devolopNumberList = value; } }

		public ShoppingCartItem()
		{
			// The subclasses use code 0 for DIY products, 1 for photo prints and 2 for shopping
			// cart items.
			ItemType = 2;
		}
	}



	[System.Serializable]
	public class DiyProductItem : BaseOrderItem
	{
		public DiyProductItem() 
		{
			ItemType = 0;
		}
	}

	[System.Serializable]
	public class PhotoPrintItem : BaseOrderItem
	{
		private List<string> unzipFolderName = new List<string>();
		public List<string> UnzipFolderName { get { return unzipFolderName; } set { unzipFolderName = value; } }

		public PhotoPrintItem() 
		{
			ItemType = 1;
		}

		/// <summary>
		/// The folder name is added after the base call, so each folder sits at the same index as
		/// its file's bytes and name.
		/// </summary>
		public void InsertFileData(byte[] data, string filename, string folderName)
		{
			base.InsertFileData(data, filename);
			UnzipFolderName.Add(folderName);
		}

	}
}
