/*
 * Main window shown after login. On load it fetches the store's templates, caches the DIY products
 * in clientdb.3df, builds the template tree, then lists the photos already in the working album.
 * Only one album is edited at a time, in Work\customTempFolder. Its mainfest.xml is created by New
 * Album and must exist before photos can be added, the album exported or a DIY order made. Photo
 * tools change the in-memory currentPhoto until Save writes it back and rebuilds the derived
 * images and pages. A confirmed DIY order launches Uploader.exe with its OrderId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using jalvivik.client.commonforms;
using jalvivik.client.diy;
using jalvivik.client.Properties;
using jalvivik.client.Utils;
using V8WseHelper;

namespace jalvivik.client
{
    /// <summary>
    /// 主窗口：DIY 模板菜单、订单（冲印、DIY、购物车）、相册（新建、添加照片、导出）和照片工具。
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// This form owns miniForm from construction and disposes it when it closes.
        /// </summary>
        private MiniForm miniForm;
        /// <summary>
        /// Replaced on each LoadTemplates call; that call also gives it the cover folder before
        /// covers are downloaded.
        /// </summary>
        private WseHelper wseHelper;
        /// <summary>
        /// Root of all saved work: the working album, saved DIY snapshots, print works in
        /// GUID-named subfolders, and Temp.
        /// </summary>
        private readonly string workPath = Path.Combine(Application.StartupPath, "Work");
        /// <summary>
        /// The single album being edited; every album and photo handler shares its paths.
        /// </summary>
        private CustomTempFolder customTempFolder;
        private ImageFilter imageFilter = new ImageFilter();
        /// <summary>
        /// A detached copy of the selected photo, owned by the form. ClearPhoto disposes it, and
        /// each photo tool replaces it.
        /// </summary>
        private Bitmap currentPhoto;

        public MainForm(MiniForm miniForm)
        {
            this.miniForm = miniForm;
            customTempFolder = new CustomTempFolder(Path.Combine(workPath, "customTempFolder"));
            InitializeComponent();
        }

        protected override void WndProc(ref Message m)
        {
            // 第二个实例找到本窗口后发来此消息
            if (m.Msg == WinHelper.WM_SHOWFIRSTINSTANCE)
            {
                ShowWindow();
            }
            // Every message, including the custom one, is still passed on to the base handler.
            base.WndProc(ref m);
        }

        private void ShowWindow()
        {
            // Restoring comes first because Show and Activate alone leave a minimized window
            // minimized.
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            Show();
            Activate();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // The photo list reflects whatever files are left in userImage on disk, so an album in
            // progress reappears at the next start.
            LoadTemplates();
            LoadPhotoList();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (miniForm != null)
            {
                miniForm.Dispose();
            }
        }

        #region DIY 模板

        /// <summary>
        /// 取得门店的 DIY 模板，显示菜单，并把 DiyProduct 缓存到 clientdb.3df 供 DIY 计价读取
        /// </summary>
        internal void LoadTemplates()
        {
            wseHelper = new WseHelper();
            DataSet ds = wseHelper.getBasicData(GlobalsHelper.Customer.DevelopStoreId);
            XmlDocument menuXml = wseHelper.initMenuXml(ds);
            // Products are cached before the menu is built, so a failed insert stops loading
            // before any menu appears.
            SaveDiyProducts(ds.Tables["DiyProduct"]);
            ShowMenu(menuXml);
            wseHelper.CoverFolder = Path.Combine(workPath, "Temp");
            wseHelper.downloadTemplateCovers();
        }

        private void SaveDiyProducts(DataTable products)
        {
            // All rows share one connection and one transaction. If an exception occurs before
            // Commit, the transaction is disposed uncommitted and none of this batch is kept.
            using (SQLiteConnection connection = new SQLiteConnection("data source=" + Path.Combine(Application.StartupPath, "clientdb.3df")))
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    // INSERT OR REPLACE overwrites rows that conflict on a unique key. Products
                    // missing from the server data are never deleted here.
                    SQLiteCommand cmd = new SQLiteCommand("INSERT OR REPLACE INTO tb_diyProduct (DiyProductId, DiyCategoryId, Name, BasePrice, PagePrice, MaxPage, MinPage, MinPhotoCount, AppendPagePer, UpdTime, Rank, Description, ClientTemplateUrl) VALUES (@DiyProductId, @DiyCategoryId, @Name, @BasePrice, @PagePrice, @MaxPage, @MinPage, @MinPhotoCount, @AppendPagePer, @UpdTime, @Rank, @Description, @ClientTemplateUrl)", connection, transaction);
                    foreach (DataRow row in products.Rows)
                    {
                        // One command is reused, with its parameters cleared and rebound for every
                        // row. The Guid, decimal, int and date conversions throw on DBNull, while
                        // Name, Description and ClientTemplateUrl become empty strings.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@DiyProductId", DbType.Guid).Value = new Guid(row["DiyProductId"].ToString());
                        cmd.Parameters.Add("@DiyCategoryId", DbType.Guid).Value = new Guid(row["DiyCategoryId"].ToString());
                        cmd.Parameters.Add("@Name", DbType.String).Value = row["Name"].ToString();
                        cmd.Parameters.Add("@BasePrice", DbType.Decimal).Value = Convert.ToDecimal(row["BasePrice"]);
                        cmd.Parameters.Add("@PagePrice", DbType.Decimal).Value = Convert.ToDecimal(row["PagePrice"]);
                        cmd.Parameters.Add("@MaxPage", DbType.Int32).Value = Convert.ToInt32(row["MaxPage"]);
                        cmd.Parameters.Add("@MinPage", DbType.Int32).Value = Convert.ToInt32(row["MinPage"]);
                        cmd.Parameters.Add("@MinPhotoCount", DbType.Int32).Value = Convert.ToInt32(row["MinPhotoCount"]);
                        cmd.Parameters.Add("@AppendPagePer", DbType.Int32).Value = Convert.ToInt32(row["AppendPagePer"]);
                        cmd.Parameters.Add("@UpdTime", DbType.DateTime).Value = Convert.ToDateTime(row["UpdTime"]);
                        cmd.Parameters.Add("@Rank", DbType.Int32).Value = Convert.ToInt32(row["Rank"]);
                        cmd.Parameters.Add("@Description", DbType.String).Value = row["Description"].ToString();
                        cmd.Parameters.Add("@ClientTemplateUrl", DbType.String).Value = row["ClientTemplateUrl"].ToString();
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// 分类 → 子分类 → 相册（相册以 categoryname 挂在同名子分类下）
        /// </summary>
        private void ShowMenu(XmlDocument menuXml)
        {
            // BeginUpdate holds repainting until EndUpdate, after the whole tree is rebuilt.
            tvTemplates.BeginUpdate();
            tvTemplates.Nodes.Clear();
            foreach (XmlNode category in menuXml.SelectNodes("root/menu/item"))
            {
                // Every item needs a label attribute, and every album needs categoryname and
                // albumname. A missing attribute makes Attributes[...] null, and reading its Value
                // then throws.
                TreeNode categoryNode = tvTemplates.Nodes.Add(category.Attributes["label"].Value);
                foreach (XmlNode child in category.SelectNodes("item"))
                {
                    string label = child.Attributes["label"].Value;
                    TreeNode childNode = categoryNode.Nodes.Add(label);
                    // The whole album list is rescanned for each subcategory. Matching is an exact
                    // string comparison of categoryname with the label, so an album appears under
                    // every subcategory with that label, and under none if no label matches.
                    foreach (XmlNode album in menuXml.SelectNodes("root/albumlist/album"))
                    {
                        if (album.Attributes["categoryname"].Value == label)
                        {
                            TreeNode albumNode = childNode.Nodes.Add(album.Attributes["albumname"].Value);
                            // Only album nodes carry a Tag, which menuNewAlbum_Click reads for
                            // diyproductid and albumname. Category nodes stay untagged, so they
                            // fail that method's check.
                            albumNode.Tag = album;
                        }
                    }
                }
            }
            tvTemplates.ExpandAll();
            tvTemplates.EndUpdate();
        }

        #endregion

        #region 订单

        // 冲印订单：选一个保存的冲印作品 Work\<guid>\mainfest.xml
        private void menuPhotoPrintOrder_Click(object sender, EventArgs e)
        {
            List<string> works = new List<string>();
            foreach (string dir in Directory.GetDirectories(workPath))
            {
                Guid guid;
                string name = Path.GetFileName(dir);
                // Only folders with 32-hex-digit GUID names that contain mainfest.xml count.
                // "3f2504e04f8911d39a0c0305e82c3301" qualifies, while customTempFolder,
                // customResultTempFolder and Temp do not.
                if (Guid.TryParseExact(name, "N", out guid) && File.Exists(Path.Combine(dir, "mainfest.xml")))
                {
                    works.Add(name);
                }
            }
            // The empty case returns here, which ChooseFromList relies on because it selects index
            // 0.
            if (works.Count == 0)
            {
                MessageBox.Show(this, "没有保存的冲印作品", Text);
                return;
            }
            string work = ChooseFromList("选择冲印作品", works);
            if (work == null)
                return;
            // 冲印要求：本窗口不填写，为空（上传程序读取它）
            using (frmComfirmOrder frm = new frmComfirmOrder(false) { SaveGuidString = work, PrintRequirt = string.Empty })
            {
                frm.ShowDialog(this);
            }
        }

        // DIY 订单：当前相册先保存到 customResultTempFolder\<guid> 并登记到 info.xml
        private void menuDiyOrder_Click(object sender, EventArgs e)
        {
            if (!File.Exists(customTempFolder.MainfestXmlFilePath))
            {
                MessageBox.Show(this, "请先新建相册", Text);
                return;
            }
            // The snapshot and its info.xml entry are written before the dialog opens, so they
            // remain whether or not the order is confirmed.
            string saveGuid = SaveCurrentAlbum();
            using (frmComfirmOrder frm = new frmComfirmOrder(false) { IsDiy = true, SaveGuidString = saveGuid, PrintRequirt = string.Empty })
            {
                // 对话框只写入 DIY 订单并给出 OrderId，由这里启动上传程序
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    // The OrderId becomes args[0] of the uploader's Main. If an uploader is
                    // already running, the new process forwards the id by WM_COPYDATA and exits;
                    // otherwise a new uploader starts.
                    Process.Start(Path.Combine(Application.StartupPath, "Uploader.exe"), frm.OrderId.ToString());
                }
            }
        }

        // 购物车订单
        private void menuShoppingCart_Click(object sender, EventArgs e)
        {
            using (frmComfirmOrder frm = new frmComfirmOrder(true))
            {
                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Copies the whole working folder under a new 32-hex-digit GUID, then appends a matching
        /// album entry to info.xml. The returned GUID is what frmComfirmOrder receives as
        /// SaveGuidString.
        /// </summary>
        private string SaveCurrentAlbum()
        {
            CustomResultTempFolder resultFolder = new CustomResultTempFolder(Path.Combine(workPath, "customResultTempFolder"));
            string saveGuid = Guid.NewGuid().ToString("N");
            CopyFolder(customTempFolder.BaseFolder, Path.Combine(resultFolder.BaseFolder, saveGuid));

            XmlDocument mainfest = new XmlDocument();
            mainfest.Load(customTempFolder.MainfestXmlFilePath);
            XmlDocument info = new XmlDocument();
            // info.xml must already exist and hold a root element, otherwise Load throws.
            info.Load(resultFolder.InfoXmlFilePath);
            XmlElement album = info.CreateElement("album");
            album.SetAttribute("guid", saveGuid);
            album.SetAttribute("producttype", "diy");
            // The album name is copied from the working manifest's root. The remaining attributes
            // are fixed values: DIY type, one print, marked as in an order, and no print
            // requirement.
            album.SetAttribute("albumname", mainfest.DocumentElement.GetAttribute("albumname"));
            album.SetAttribute("printnumber", "1");
            album.SetAttribute("inOrder", "true");
            album.SetAttribute("printrequirt", "");
            info.DocumentElement.AppendChild(album);
            info.Save(resultFolder.InfoXmlFilePath);
            return saveGuid;
        }

        /// <summary>
        /// A recursive copy that merges into an existing target: files with the same name are
        /// overwritten, and extra files already in the target stay.
        /// </summary>
        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(source))
            {
                CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)));
            }
        }

        #endregion

        #region 相册

        // 新建相册：清空 Work\customTempFolder，以选中的模板写 mainfest.xml
        private void menuNewAlbum_Click(object sender, EventArgs e)
        {
            // Only album nodes carry an XmlNode Tag, so having no selection or selecting a
            // category node gives null.
            XmlNode album = tvTemplates.SelectedNode == null ? null : tvTemplates.SelectedNode.Tag as XmlNode;
            if (album == null)
            {
                MessageBox.Show(this, "请先在左侧选择相册模板", Text);
                return;
            }
            // The photo on screen belongs to the old album, so it is released before the folders
            // are reset.
            ClearPhoto();
            customTempFolder.InitFolders();
            XmlDocument mainfest = new XmlDocument();
            XmlElement root = mainfest.CreateElement("imageList");
            // Round-tripping through Guid normalizes the id and throws on non-GUID text. For
            // example, "{3F2504E0-4F89-11D3-9A0C-0305E82C3301}" becomes
            // "3f2504e0-4f89-11d3-9a0c-0305e82c3301".
            root.SetAttribute("diyproductid", new Guid(album.Attributes["diyproductid"].Value).ToString());
            root.SetAttribute("albumname", album.Attributes["albumname"].Value);
            mainfest.AppendChild(root);
            mainfest.Save(customTempFolder.MainfestXmlFilePath);
            LoadPhotoList();
        }

        // 添加照片：复制到 userImage，生成缩略图和缩放图；每张照片作为相册的一页
        private void menuAddPhotos_Click(object sender, EventArgs e)
        {
            if (!File.Exists(customTempFolder.MainfestXmlFilePath))
            {
                MessageBox.Show(this, "请先新建相册", Text);
                return;
            }
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = "添加照片";
                dlg.Filter = "图片文件|*.jpg;*.jpeg;*.png;*.bmp|所有文件|*.*";
                dlg.Multiselect = true;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                AddPhotos(dlg.FileNames);
            }
            LoadPhotoList();
        }

        /// <summary>
        /// The manifest is loaded once and saved once after the loop. An exception partway through
        /// therefore leaves the copied image files but adds no new pages.
        /// </summary>
        internal void AddPhotos(string[] fileNames)
        {
            XmlDocument mainfest = new XmlDocument();
            mainfest.Load(customTempFolder.MainfestXmlFilePath);
            foreach (string fileName in fileNames)
            {
                string name = Path.GetFileName(fileName);
                // Only the file name is kept, so two sources with the same name share one
                // userImage file, and the later copy replaces the earlier one.
                string userImage = Path.Combine(customTempFolder.UserImageFolder, name);
                File.Copy(fileName, userImage, true);
                MakeCopies(name);

                // 页面由模板编辑器（photoalbum.swf）排版；这里一页就是这张照片的缩放图
                string page = "page" + (mainfest.DocumentElement.ChildNodes.Count + 1);
                // page was numbered from the manifest's current child count: with three pages the
                // next is "page4", and adding the same photo again makes another page. Its .jpg is
                // the scaled copy, which MakeCopies always writes as JPEG, even for a PNG source.
                File.Copy(Path.Combine(customTempFolder.UserScaledImageFolder, name), Path.Combine(customTempFolder.OutputFolder, page + ".jpg"), true);
                XmlElement item = mainfest.CreateElement("item");
                // tempfilename links this entry to its output file, which menuSavePhoto_Click uses
                // to refresh the page.
                item.SetAttribute("tempfilename", page);
                XmlElement container = mainfest.CreateElement("container");
                XmlElement photo = mainfest.CreateElement("item");
                photo.SetAttribute("originalFileName", "file:///" + Path.GetFullPath(fileName).Replace('\\', '/').Replace(':', '|'));
                container.AppendChild(photo);
                item.AppendChild(container);
                mainfest.DocumentElement.AppendChild(item);
            }
            mainfest.Save(customTempFolder.MainfestXmlFilePath);
        }

        /// <summary>
        /// userImage 中照片的缩略图（268x201 内）和缩放图
        /// </summary>
        private void MakeCopies(string name)
        {
            string userImage = ImagePath(Path.Combine(customTempFolder.UserImageFolder, name));
            // The ImageFilter is constructed only for what its constructor does with the two
            // paths; the instance is not kept.
            new ImageFilter(userImage, ImagePath(Path.Combine(customTempFolder.UserImageThumbFolder, name)));
            // The scaled copy is saved as JPEG under the photo's original name, and the bitmap is
            // disposed at the end of the using block.
            using (Bitmap scaled = imageFilter.ScaleBitmap(userImage, 800, 600))
            {
                scaled.Save(ImagePath(Path.Combine(customTempFolder.UserScaledImageFolder, name)), ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// GDI+ 读写图片不认反斜杠目录（Mono）；Windows 上不变
        /// </summary>
        private static string ImagePath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        // 导出相册
        private void menuExport_Click(object sender, EventArgs e)
        {
            if (!File.Exists(customTempFolder.MainfestXmlFilePath))
            {
                MessageBox.Show(this, "请先新建相册", Text);
                return;
            }
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = "导出相册";
                dlg.Filter = "Flash 文件|*.swf";
                dlg.DefaultExt = "swf";
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                // The store's name and phone come from MainDevelopStore, and the manifest is
                // passed as XML text rather than as a path. The ExportSwf instance is not kept.
                new ExportSwf(GlobalsHelper.MainDevelopStore.Name, GlobalsHelper.MainDevelopStore.Phone, dlg.FileName, File.ReadAllText(customTempFolder.MainfestXmlFilePath), false);
            }
        }

        #endregion

        #region 照片工具

        private void LoadPhotoList()
        {
            // The list is cleared first, so a missing userImage folder leaves it empty. Entries
            // are bare file names in GetFiles order, which is not guaranteed to be sorted.
            lstPhotos.Items.Clear();
            if (!Directory.Exists(customTempFolder.UserImageFolder))
                return;
            foreach (string file in Directory.GetFiles(customTempFolder.UserImageFolder))
            {
                lstPhotos.Items.Add(Path.GetFileName(file));
            }
        }

        private void lstPhotos_SelectedIndexChanged(object sender, EventArgs e)
        {
            ClearPhoto();
            if (lstPhotos.SelectedItem == null)
                return;
            // A bitmap loaded from a file keeps that file locked. Its pixels are therefore copied
            // into a new Bitmap and the loaded one is disposed at once, which lets
            // menuSavePhoto_Click later overwrite the same file.
            using (Bitmap bitmap = new Bitmap(ImagePath(Path.Combine(customTempFolder.UserImageFolder, lstPhotos.SelectedItem.ToString()))))
            {
                currentPhoto = new Bitmap(bitmap);
            }
            picPhoto.Image = currentPhoto;
        }

        private void ClearPhoto()
        {
            // The PictureBox releases the image before it is disposed, so it never paints a
            // disposed bitmap.
            picPhoto.Image = null;
            if (currentPhoto != null)
            {
                currentPhoto.Dispose();
                currentPhoto = null;
            }
        }

        /// <summary>
        /// ImageFilter 的方法释放传入的图片并返回新图
        /// </summary>
        private void ApplyToPhoto(Func<Bitmap, Bitmap> filter)
        {
            if (currentPhoto == null)
            {
                MessageBox.Show(this, "请先选择照片", Text);
                return;
            }
            // The bitmap is detached first because the filter disposes the bitmap being shown.
            picPhoto.Image = null;
            // Edits stay in memory and build on each other until menuSavePhoto_Click writes them
            // out. Choosing another photo discards them.
            currentPhoto = filter(currentPhoto);
            picPhoto.Image = currentPhoto;
        }

        private float RotateAngle
        {
            // Parsed on every use with the invariant culture, so the setting uses a dot for
            // decimals in any locale, as in "90.5". A non-numeric value throws FormatException.
            get { return float.Parse(Settings.Default.RotateAngle, CultureInfo.InvariantCulture); }
        }

        private void menuRotate_Click(object sender, EventArgs e)
        {
            ApplyToPhoto(b => imageFilter.RotateImage(b, RotateAngle));
        }

        private void menuRotateCanvas_Click(object sender, EventArgs e)
        {
            ApplyToPhoto(b => imageFilter.RotateCanvas(b, RotateAngle));
        }

        private void menuGray_Click(object sender, EventArgs e)
        {
            ApplyToPhoto(b => imageFilter.GrayImage(b));
        }

        private void menuBrightness_Click(object sender, EventArgs e)
        {
            // Each click applies the step again to the already changed photo.
            ApplyToPhoto(b => imageFilter.SetBrightness(b, 0.1f));
        }

        // 剪裁：保留中间 80%
        private void menuCut_Click(object sender, EventArgs e)
        {
            // Integer division applies: a 1000x800 photo gives Rectangle(100, 80, 800, 640).
            ApplyToPhoto(b => imageFilter.CutImage(b, new Rectangle(b.Width / 10, b.Height / 10, b.Width * 8 / 10, b.Height * 8 / 10)));
        }

        // 保存到 userImage 中的照片，重做缩略图和缩放图，并用新的缩放图重做由它做成的相册页面
        private void menuSavePhoto_Click(object sender, EventArgs e)
        {
            // Saving needs both an edited photo and a selected list name, which gives the target
            // file.
            if (currentPhoto == null || lstPhotos.SelectedItem == null)
            {
                MessageBox.Show(this, "请先选择照片", Text);
                return;
            }
            string name = lstPhotos.SelectedItem.ToString();
            // Overwrites the userImage file with JPEG data, whatever its extension.
            currentPhoto.Save(ImagePath(Path.Combine(customTempFolder.UserImageFolder, name)), ImageFormat.Jpeg);
            // The thumbnail and scaled copy are rebuilt from the saved file before pages are
            // refreshed, because the page copies come from the scaled image.
            MakeCopies(name);
            XmlDocument mainfest = new XmlDocument();
            mainfest.Load(customTempFolder.MainfestXmlFilePath);
            foreach (XmlElement page in mainfest.DocumentElement.ChildNodes)
            {
                string original = ((XmlElement)page.SelectSingleNode("container/item")).GetAttribute("originalFileName");
                if (original.Substring(original.LastIndexOf('/') + 1) == name)
                {
                    File.Copy(Path.Combine(customTempFolder.UserScaledImageFolder, name), Path.Combine(customTempFolder.OutputFolder, page.GetAttribute("tempfilename") + ".jpg"), true);
                }
            }
            MessageBox.Show(this, "照片已保存", Text);
        }

        #endregion

        /// <summary>
        /// 一个简单的列表选择框，返回选中项，取消时为 null
        /// </summary>
        private string ChooseFromList(string title, List<string> items)
        {
            using (Form dlg = new Form())
            {
                ListBox list = new ListBox();
                list.Dock = DockStyle.Fill;
                list.Items.AddRange(items.ToArray());
                // Selecting index 0 requires at least one item, which menuPhotoPrintOrder_Click
                // guarantees.
                list.SelectedIndex = 0;
                Button ok = new Button();
                ok.Text = "确定";
                ok.Dock = DockStyle.Bottom;
                ok.DialogResult = DialogResult.OK;
                dlg.Controls.Add(list);
                dlg.Controls.Add(ok);
                dlg.AcceptButton = ok;
                dlg.Text = title;
                dlg.ClientSize = new Size(320, 200);
                dlg.StartPosition = FormStartPosition.CenterParent;
                // Setting DialogResult on a modal form closes it, so a double-click acts like the
                // OK button.
                list.DoubleClick += delegate { dlg.DialogResult = DialogResult.OK; };
                // Closing the window without pressing OK, or having no selection, yields null.
                if (dlg.ShowDialog(this) != DialogResult.OK || list.SelectedItem == null)
                    return null;
                return list.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// WinForms docks controls starting from the last one added. menuStrip therefore takes the
        /// top, tvTemplates the far left, lstPhotos the strip beside it, and picPhoto the rest, so
        /// changing the Add order changes the layout.
        /// </summary>
        private void InitializeComponent()
        {
            menuStrip = new MenuStrip();
            tvTemplates = new TreeView();
            lstPhotos = new ListBox();
            picPhoto = new PictureBox();
            SuspendLayout();

            ToolStripMenuItem menuOrder = new ToolStripMenuItem("订单(&O)");
            menuOrder.DropDownItems.Add("冲印订单(&P)...", null, menuPhotoPrintOrder_Click);
            menuOrder.DropDownItems.Add("DIY相册订单(&D)", null, menuDiyOrder_Click);
            menuOrder.DropDownItems.Add("购物车(&C)", null, menuShoppingCart_Click);
            ToolStripMenuItem menuAlbum = new ToolStripMenuItem("相册(&A)");
            menuAlbum.DropDownItems.Add("新建相册(&N)", null, menuNewAlbum_Click);
            menuAlbum.DropDownItems.Add("添加照片(&A)...", null, menuAddPhotos_Click);
            menuAlbum.DropDownItems.Add("导出相册(&E)...", null, menuExport_Click);
            ToolStripMenuItem menuPhoto = new ToolStripMenuItem("照片(&P)");
            menuPhoto.DropDownItems.Add("旋转(&R)", null, menuRotate_Click);
            menuPhoto.DropDownItems.Add("旋转画布(&C)", null, menuRotateCanvas_Click);
            menuPhoto.DropDownItems.Add("灰度(&G)", null, menuGray_Click);
            menuPhoto.DropDownItems.Add("亮度(&B)", null, menuBrightness_Click);
            menuPhoto.DropDownItems.Add("剪裁(&T)", null, menuCut_Click);
            menuPhoto.DropDownItems.Add("保存(&S)", null, menuSavePhoto_Click);
            menuStrip.Items.AddRange(new ToolStripItem[] { menuOrder, menuAlbum, menuPhoto });

            tvTemplates.Dock = DockStyle.Left;
            tvTemplates.Width = 200;
            tvTemplates.HideSelection = false;
            tvTemplates.Name = "tvTemplates";

            lstPhotos.Dock = DockStyle.Left;
            lstPhotos.Width = 160;
            lstPhotos.Name = "lstPhotos";
            lstPhotos.SelectedIndexChanged += new EventHandler(lstPhotos_SelectedIndexChanged);

            picPhoto.Dock = DockStyle.Fill;
            picPhoto.SizeMode = PictureBoxSizeMode.Zoom;
            picPhoto.Name = "picPhoto";

            Controls.Add(picPhoto);
            Controls.Add(lstPhotos);
            Controls.Add(tvTemplates);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            ClientSize = new Size(760, 480);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Program.ApplicationName;
            Load += new EventHandler(MainForm_Load);
            FormClosed += new FormClosedEventHandler(MainForm_FormClosed);
            ResumeLayout(false);
            PerformLayout();
        }

        private MenuStrip menuStrip;
        internal TreeView tvTemplates;
        internal ListBox lstPhotos;
        private PictureBox picPhoto;
    }
}
