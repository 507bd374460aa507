/*
 * Lets a user view and change one WinForms control's appearance and layout through a property bag,
 * and records the changes in that control's row of the screen configuration. The constructor
 * copies the control's current values into bag entries and then hooks the bag's get and set
 * events, so later reads come live from the control and edits go through the private SetValue
 * switch. SetValue updates both the control and configRow; for pictures it stores only a "1"/"0"
 * flag, while CacheImage writes the picture itself as a PNG named after the control key.
 * DeserializeAll goes the other way: it reapplies stored row values to the control and loads those
 * PNG files using the same naming scheme. The public writers call SynchronizeRow before SetValue,
 * and RefreshSize, RefreshLocation and Reset dereference configRow right after that call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace FlavourWinLib
{
    /// <summary>
    /// Adapter for a single control. It is built with the control and its key, and it relies on the
    /// inherited pbag, configRow, ParentConfig and ItemKey.
    /// </summary>
    public class PropertiesControl : PropertiesBase
    {
        /// <summary>
        /// These names are used in three ways: as reflection property names, as property-bag keys,
        /// and as SetValue case labels. GetProperty and TypeDescriptor look them up by exact
        /// string, so each must spell the control's public property name.
        /// </summary>
        public const String _TEXT = "Text";
        public const String _TOOLTIP = "ToolTip";
        const String _FONT = "Font";
        const String _FORECOLOUR = "ForeColor";
        public const String _LOCATION = "Location";
        public const String _SIZE = "Size";
        const String _BACKCOLOUR = "BackColor";
        const String _ANCHOR = "Anchor";
        const String _DOCK = "Dock";
        const String _VISIBLE = "Visible";
        public const String _TABINDEX = "TabIndex";
        const String _ALIGN = "TextAlign";
        const String _IMAGE = "Image";
        /// <summary>
        /// Control has no Image2, Image3 or BackgroundImage2/3 properties. GetProperty only finds
        /// them on control types that declare them, and AddProperty leaves them out everywhere
        /// else.
        /// </summary>
        const String _IMAGE2 = "Image2";
        const String _IMAGE3 = "Image3";
        const String _ACCTEXT = "AccessibleDescription";
        const String _BACKIMAGE = "BackgroundImage";
        const String _BACKIMAGE2 = "BackgroundImage2";
        const String _BACKIMAGE3 = "BackgroundImage3";
        const String _BACKIMAGELAYOUT = "BackgroundImageLayout";
        const String _PADDING = "Padding";
        const String _MARGIN = "Margin";
        const String _BORDERSTYLE = "BorderStyle";
        /// <summary>
        /// Used as the category of the hand-built ToolTip entry in the constructor.
        /// </summary>
        const string _DATA = "Data";
        const string _APPEARANCE = "Appearance";
        const string _LAYOUT = "Layout";

        /// <summary>
        /// The control being configured. Every read and write in this class goes to it, mostly by
        /// reflection on its runtime type.
        /// </summary>
        public Control MasterControl;

        /// <summary>
        /// File-name stem for cached pictures. For example, "btnOk" gives btnOk.png, btnOk_2.png,
        /// btnOk_bg.png and so on, in both CacheImage and DeserializeAll.
        /// </summary>
        string cKey;

        public PropertiesControl(Config cf, Control c, String controlKey)
            : base(cf, c, controlKey)
        {
            cKey = controlKey;
            MasterControl = c;
            directive = cf.propertiesExtender.GetDirective(c);

            AddProperty(_TEXT);

            // ToolTip is not a property of the control, so AddProperty cannot find it by
            // reflection and it is built here. It is added only when a ToolTip component exists. A
            // TabPage is the exception, because it carries its own ToolTipText.
            if (ParentConfig.toolTip != null && IsPropertyConfigurable(_TOOLTIP))
            {
                string tt;
                if (c is TabPage)
                    tt = ((TabPage)c).ToolTipText;
                else
                    tt = ParentConfig.toolTip.GetToolTip(MasterControl);
                pbag.Properties.Add(new PropertySpec(_TOOLTIP, typeof(String), _DATA, "The text that pops up when you hover over a control", tt));
            }

            // Each call appends an entry in this order, or silently adds nothing. Anchor, Dock,
            // Visible and AccessibleDescription are never added, so they never appear in the bag,
            // yet SetValue and DeserializeAll still handle them.
            AddProperty(_FONT);
            AddProperty(_FORECOLOUR);
            AddProperty(_BACKCOLOUR);
            AddProperty(_LOCATION);
            AddProperty(_SIZE);
            AddProperty(_TABINDEX);
            AddProperty(_ALIGN);
            AddProperty(_IMAGE);
            AddProperty(_IMAGE2);
            AddProperty(_IMAGE3);
            AddProperty(_BACKIMAGE);
            AddProperty(_BACKIMAGE2);
            AddProperty(_BACKIMAGE3);
            AddProperty(_BACKIMAGELAYOUT);
            AddProperty(_PADDING);
            AddProperty(_MARGIN);
            AddProperty(_BORDERSTYLE);

            // Hooked only after all entries exist. From then on the bag reads values live through
            // pbag_GetValue and routes edits through pbag_SetValue.
            pbag.GetValue += pbag_GetValue;
            pbag.SetValue += pbag_SetValue;
        }

        /// <summary>
        /// Adds an entry only if three checks pass: the property is configurable, the runtime type
        /// declares it publicly, and its descriptor is browsable. The value captured now is handed
        /// to the PropertySpec with the descriptor's display name, type, category and description.
        /// </summary>
        void AddProperty(String propertyName)
        {
            try
            {
                if (IsPropertyConfigurable(propertyName))
                {
                    // GetProperty returns null for a name the type lacks. It throws
                    // AmbiguousMatchException when a derived type redeclares the property. The
                    // empty catch below turns that and any other failure into simply leaving the
                    // property out.
                    System.Reflection.PropertyInfo pi = MasterControl.GetType().GetProperty(propertyName);
                    if (pi != null)
                    {

                        // The descriptor supplies the metadata shown in the grid. Properties
                        // marked non-browsable are hidden here even though reflection found them.
                        PropertyDescriptor pd = TypeDescriptor.GetProperties(MasterControl)[propertyName];
                        if (pd != null && pd.IsBrowsable)
                        {
                            object val;
                            if (propertyName == _VISIBLE)
                            {
                                val = true;
                            }
                            else
                                val = pi.GetValue(MasterControl, null);

                            pbag.Properties.Add(new PropertySpec(pd.DisplayName, pd.PropertyType, pd.Category, pd.Description, val));
                        }
                    }
                }

            }
            catch (Exception)
            {
                //nothing
            }
        }

        /// <summary>
        /// Copies stored customisations onto the control. Each column is applied only when it is
        /// non-null in the row and the property passes IsPropertyConfigurable. When no row exists
        /// for ItemKey, the control is left untouched.
        /// </summary>
        public override void DeserializeAll(String ItemKey)
        {
            // The row is looked up once. Later calls reuse the cached configRow until ResetAll
            // clears it.
            if (configRow == null)
                configRow = ParentConfig.configSettings.ScreenConfig.FindByItemKey(ItemKey);
            if (configRow != null)
            {


                if (!configRow.IsBackColorNull() && IsPropertyConfigurable(_BACKCOLOUR, true))
                {
                    MasterControl.BackColor = DeserializeColor(configRow.BackColor);
                }

                if (!configRow.IsForeColorNull() && IsPropertyConfigurable(_FORECOLOUR, true))
                {
                    MasterControl.ForeColor = DeserializeColor(configRow.ForeColor);
                }

                if (!configRow.IsTextNull() && IsPropertyConfigurable(_TEXT, true))
                {
                    MasterControl.Text = configRow.Text;
                }

                // Mirrors the constructor's ToolTip handling. A TabPage stores its own text; other
                // controls go through the shared component, and only if one exists.
                if (!configRow.IsToolTipNull() && IsPropertyConfigurable(_TOOLTIP, true))
                {
                    if (MasterControl is TabPage)
                        ((TabPage)MasterControl).ToolTipText = configRow.ToolTip;
                    else
                        if (ParentConfig.toolTip != null)
                    ParentConfig.toolTip.SetToolTip(MasterControl, configRow.ToolTip);
                }

                if (!configRow.IsFontNull() && IsPropertyConfigurable(_FONT, true))
                {
                    MasterControl.Font = DeserializeFont(configRow.Font);
                }

                if (!configRow.IsLocationNull() && IsPropertyConfigurable(_LOCATION, true))
                {
                    MasterControl.Location = DeserializeLocation(configRow.Location);
                }

                if (!configRow.IsSizeNull() && IsPropertyConfigurable(_SIZE, true))
                {
                    MasterControl.Size = DeserializeSize(configRow.Size);
                }

                if (!configRow.IsAnchorNull() && IsPropertyConfigurable(_ANCHOR, true))
                {
                    MasterControl.Anchor = DeserializeAnchor(configRow.Anchor);
                }


                if (!configRow.IsDockNull() && IsPropertyConfigurable(_DOCK, true))
                {
                    MasterControl.Dock = DeserializeDock(configRow.Dock);
                }


                if (!configRow.IsVisibleNull() && IsPropertyConfigurable(_VISIBLE, true))
                {

                    MasterControl.Visible = DeserializeBoolean(configRow.Visible);
                }

                if (!configRow.IsTabIndexNull() && IsPropertyConfigurable(_TABINDEX, true))
                {
                    // TabIndex is stored as decimal text, written by SetValue with ToString.
                    // Int32.Parse throws on text that is not a whole number, and nothing here
                    // catches that.
                    MasterControl.TabIndex = Int32.Parse(configRow.TabIndex);
                }

                if (!configRow.IsTextAlignNull() && IsPropertyConfigurable(_ALIGN, true))
                {
                    // TextAlign has different types on different controls, ContentAlignment on
                    // some and HorizontalAlignment on others. The descriptor's type picks the
                    // matching deserializer. A TextAlign of any other type is left as it is.
                    PropertyDescriptor pd1 = TypeDescriptor.GetProperties(MasterControl)[_ALIGN];
                    if (pd1.PropertyType == typeof(ContentAlignment))
                    {
                        MasterControl.GetType().GetProperty(_ALIGN).SetValue(MasterControl, DeserializeContentAlignment(configRow.TextAlign), null);
                    }
                    else
                        if (pd1.PropertyType == typeof(HorizontalAlignment))
                        {
                            MasterControl.GetType().GetProperty(_ALIGN).SetValue(MasterControl, DeserializeHorizontalAlignment(configRow.TextAlign), null);
                        }
                }

                if (!configRow.IsImageNull() && IsPropertyConfigurable(_IMAGE, true))
                {
                    // A flag of "1" means a picture was saved to the theme folder, and "0" means
                    // the picture was deliberately removed. Any other value, such as the null that
                    // Reset writes, leaves the control's picture alone.
                    if (configRow.Image == "1")
                    {
                        // The file name must match the one CacheImage writes. For example, key
                        // "btnOk" gives Themes/<flavour>/btnOk.png under the application folder.
                        String themeDir = String.Format(@"{0}Themes/{1}", AppDomain.CurrentDomain.BaseDirectory, Flavour.FlavourDesc);
                        String imagePath = String.Format(@"{0}/{1}.png", themeDir, cKey);
                        // If the flag says "1" but the file is missing, the control keeps whatever
                        // picture it already has.
                        if (File.Exists(imagePath))
                        {
                            // Image.FromFile keeps the file locked for as long as the image is
                            // alive. Drawing into a new Bitmap and disposing the original frees
                            // the file, so CacheImage can overwrite the same path later.
                            Image fileImage = Image.FromFile(imagePath);
                            Bitmap copy = new Bitmap(fileImage);
                            fileImage.Dispose();
                            MasterControl.GetType().GetProperty(_IMAGE).SetValue(MasterControl, copy, null);
                        }
                    }
                    else if (configRow.Image == "0")
                    {
                        MasterControl.GetType().GetProperty(_IMAGE).SetValue(MasterControl, null, null);
                    }
                }

                if (!configRow.IsImage2Null() && IsPropertyConfigurable(_IMAGE2, true))
                {
                    if (configRow.Image2 == "1")
                    {
                        String themeDir = String.Format(@"{0}Themes/{1}", AppDomain.CurrentDomain.BaseDirectory, Flavour.FlavourDesc);
                        // The "_2" suffix must match the name CacheImage builds for Image2.
                        String imagePath = String.Format(@"{0}/{1}_2.png", themeDir, cKey);
                        if (File.Exists(imagePath))
                        {
                            Image fileImage = Image.FromFile(imagePath);
                            Bitmap copy = new Bitmap(fileImage);
                            fileImage.Dispose();
                            MasterControl.GetType().GetProperty(_IMAGE2).SetValue(MasterControl, copy, null);
                        }
                    }
                    else if (configRow.Image2 == "0")
                    {
                        MasterControl.GetType().GetProperty(_IMAGE2).SetValue(MasterControl, null, null);
                    }
                }

                if (!configRow.IsImage3Null() && IsPropertyConfigurable(_IMAGE3, true))
                {
                    if (configRow.Image3 == "1")
                    {
                        String themeDir = String.Format(@"{0}Themes/{1}", AppDomain.CurrentDomain.BaseDirectory, Flavour.FlavourDesc);
                        String imagePath = String.Format(@"{0}/{1}_3.png", themeDir, cKey);
                        if (File.Exists(imagePath))
                        {
                            Image fileImage = Image.FromFile(imagePath);
                            Bitmap copy = new Bitmap(fileImage);
                            fileImage.Dispose();
                            MasterControl.GetType().GetProperty(_IMAGE3).SetValue(MasterControl, copy, null);
                        }
                    }
                    else if (configRow.Image3 == "0")
                    {
                        MasterControl.GetType().GetProperty(_IMAGE3).SetValue(MasterControl, null, null);
                    }
                }

                if (!configRow.IsBackgroundImageNull() && IsPropertyConfigurable(_BACKIMAGE, true))
                {
                    if (configRow.BackgroundImage == "1")
                    {
                        String themeDir = String.Format(@"{0}Themes/{1}", AppDomain.CurrentDomain.BaseDirectory, Flavour.FlavourDesc);
                        // Background pictures use "_bg", "_bg2" and "_bg3" suffixes, again
                        // matching CacheImage.
                        String imagePath = String.Format(@"{0}/{1}_bg.png", themeDir, cKey);
                        if (File.Exists(imagePath))
                        {
                            Image fileImage = Image.FromFile(imagePath);
                            Bitmap copy = new Bitmap(fileImage);
                            fileImage.Dispose();
                            MasterControl.GetType().GetProperty(_BACKIMAGE).SetValue(MasterControl, copy, null);
                        }
                    }
                    else if (configRow.BackgroundImage == "0")
                    {
                        MasterControl.GetType().GetProperty(_BACKIMAGE).SetValue(MasterControl, null, null);
                    }
                }

                if (!configRow.IsBackgroundImage2Null() && IsPropertyConfigurable(_BACKIMAGE2, true))
                {
                    if (configRow.BackgroundImage2 == "1")
                    {
                        String themeDir = String.Format(@"{0}Themes/{1}", AppDomain.CurrentDomain.BaseDirectory, Flavour.FlavourDesc);
                        String imagePath = String.Format(@"{0}/{1}_bg2.png", themeDir, cKey);
                        if (File.Exists(imagePath))
                        {
                            Image fileImage = Image.FromFile(imagePath);
                            Bitmap copy = new Bitmap(fileImage);
                            fileImage.Dispose();
                            MasterControl.GetType().GetProperty(_BACKIMAGE2).SetValue(MasterControl, copy, null);
                        }
                    }
                    else if (configRow.BackgroundImage2 == "0")
                    {
                        MasterControl.GetType().GetProperty(_BACKIMAGE2).SetValue(MasterControl, null, null);
                    }
                }

                if (!configRow.IsBackgroundImage3Null() && IsPropertyConfigurable(_BACKIMAGE3, true))
                {
                    if (configRow.BackgroundImage3 == "1")
                    {
                        String themeDir = String.Format(@"{0}Themes/{1}", AppDomain.CurrentDomain.BaseDirectory, Flavour.FlavourDesc);
                        String imagePath = String.Format(@"{0}/{1}_bg3.png", themeDir, cKey);
                        if (File.Exists(imagePath))
                        {
                            Image fileImage = Image.FromFile(imagePath);
                            Bitmap copy = new Bitmap(fileImage);
                            fileImage.Dispose();
                            MasterControl.GetType().GetProperty(_BACKIMAGE3).SetValue(MasterControl, copy, null);
                        }
                    }
                    else if (configRow.BackgroundImage3 == "0")
                    {
                        MasterControl.GetType().GetProperty(_BACKIMAGE3).SetValue(MasterControl, null, null);
                    }
                }

                if (!configRow.IsMarginNull() && IsPropertyConfigurable(_MARGIN, true))
                {
                    // Margin and Padding share one text format, so the same deserializer handles
                    // both.
                    MasterControl.Margin = DeserializePadding(configRow.Margin);
                }

                if (!configRow.IsPaddingNull() && IsPropertyConfigurable(_PADDING, true))
                {
                    MasterControl.Padding = DeserializePadding(configRow.Padding);
                }

                if (!configRow.IsBackgroundImageLayoutNull() && IsPropertyConfigurable(_BACKIMAGELAYOUT, true))
                {
                    // Set through reflection by name. The value is handed to the property's setter
                    // exactly as DeserializeImageLayout returns it.
                    MasterControl.GetType().GetProperty(_BACKIMAGELAYOUT).SetValue(MasterControl, DeserializeImageLayout(configRow.BackgroundImageLayout), null);
                }

                if (!configRow.IsBorderStyleNull() && IsPropertyConfigurable(_BORDERSTYLE, true))
                {
                    MasterControl.GetType().GetProperty(_BORDERSTYLE).SetValue(MasterControl, DeserializeBorderStyle(configRow.BorderStyle), null);
                }

                if (!configRow.IsAccessibleDescriptionNull() && IsPropertyConfigurable(_ACCTEXT, true))
                {
                    MasterControl.GetType().GetProperty(_ACCTEXT).SetValue(MasterControl, configRow.AccessibleDescription, null);
                }
            }
        }

        /// <summary>
        /// Pushes each bag entry back to its DefaultValue through SetValue. Those writes also touch
        /// configRow if it exists, and then the row is deleted and the reference dropped. The
        /// stored customisations go with the row, and the next DeserializeAll looks the row up
        /// again by ItemKey.
        /// </summary>
        public override void ResetAll()
        {
            foreach (PropertySpec ps in pbag.Properties)
            {
                SetValue(ps.Name, ps.DefaultValue);
            }

            if (configRow != null)
                configRow.Delete();
            configRow = null;
        }

        /// <summary>
        /// Resets one property to its spec's DefaultValue. Names that are not configurable or not
        /// in the bag are ignored.
        /// </summary>
        public override void Reset(String PropertyKey)
        {
            if (IsPropertyConfigurable(PropertyKey))
            {
                // IndexOf gives a negative result for a key the bag does not hold. That covers
                // every property AddProperty skipped.
                int i = pbag.Properties.IndexOf(PropertyKey);
                if (i >= 0)
                {
                    PropertySpec ps = pbag.Properties[i];
                    SetValue(ps.Name, ps.DefaultValue);
                    SynchronizeRow();

                    // For pictures, SetValue has just written "1" or "0". Overwriting that with
                    // null returns the column to unset, so DeserializeAll will neither load nor
                    // remove the picture.
                    switch (ps.Name)
                    {
                        case _IMAGE:
                            configRow.Image = null;
                            break;

                        case _IMAGE2:
                            configRow.Image2 = null;
                            break;

                        case _IMAGE3:
                            configRow.Image3 = null;
                            break;

                        case _BACKIMAGE:
                            configRow.BackgroundImage = null;
                            break;

                        case _BACKIMAGE2:
                            configRow.BackgroundImage2 = null;
                            break;

                        case _BACKIMAGE3:
                            configRow.BackgroundImage3 = null;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears a property to an empty value. It uses "" for entries whose TypeName contains
        /// "String", such as System.String, and null for everything else. A null picture stores
        /// flag "0", so the picture stays removed after reload. Any exception is swallowed by the
        /// empty catch.
        /// </summary>
        public override void Clear(String PropertyKey)
        {
            try
            {
                int i = pbag.Properties.IndexOf(PropertyKey);
                if (i >= 0)
                {
                    PropertySpec ps = pbag.Properties[i];
                    SynchronizeRow();

                    if (ps.TypeName.Contains("String"))
                    {
                        SetValue(ps.Name, "");
                    }
                    else
                        SetValue(ps.Name, null);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For entries whose TypeName contains "Image", this saves the current picture as a PNG on
        /// the desktop. It then opens that file with the shell's default program for .png, and
        /// nothing here reads the file back.
        /// </summary>
        public override void Edit(String PropertyKey)
        {
            try
            {
                int i = pbag.Properties.IndexOf(PropertyKey);
                if (i >= 0)
                {
                    PropertySpec ps = pbag.Properties[i];
                    SynchronizeRow();

                    if (ps.TypeName.Contains(_IMAGE))
                    {
                        // If the value is not an Image, CacheImage returns "". That happens with
                        // no picture set, or with ImageLayout, whose type name also contains
                        // "Image". Process.Start then fails on the empty file name, and the catch
                        // swallows the error.
                        String ImgPath = CacheImage(MasterControl.GetType().GetProperty(ps.Name).GetValue(MasterControl, null), ps.Name, true);
                        System.Diagnostics.Process p = new System.Diagnostics.Process();
                        p.StartInfo.FileName = ImgPath;
                        p.StartInfo.UseShellExecute = true;
                        p.Start();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Supplies bag reads from the control's current state rather than from the value captured
        /// at construction.
        /// </summary>
        void pbag_GetValue(object sender, PropertySpecEventArgs e)
        {
            if (e.Property.Name == _TOOLTIP)
            {
                // The ToolTip entry only exists when ParentConfig.toolTip was non-null at
                // construction, so this branch has a component to ask.
                if (MasterControl is TabPage)
                    e.Value = ((TabPage)MasterControl).ToolTipText;
                else
                    e.Value = ParentConfig.toolTip.GetToolTip(MasterControl);
                return;
            }

            // Every other entry is read by reflection using the spec name. This only works because
            // the name matches a public property on the control.
            e.Value = MasterControl.GetType().GetProperty(e.Property.Name).GetValue(MasterControl, null);
        }

        /// <summary>
        /// Stores the control's current size in the row without calling SetValue. There is no
        /// isDefault check, so the value is always recorded rather than blanked.
        /// </summary>
        public void RefreshSize()
        {
            SynchronizeRow();
            configRow.Size = SerializeSize(MasterControl.Size);
        }

        /// <summary>
        /// Same as RefreshSize, but for the control's current location.
        /// </summary>
        public void RefreshLocation()
        {
            SynchronizeRow();
            configRow.Location = SerializeLocation(MasterControl.Location);
        }

        /// <summary>
        /// The order here matters. CacheImage writes the PNG to the theme folder first, so the file
        /// exists by the time SetValue records flag "1". Values that are not images pass through
        /// CacheImage with no effect. A TabIndex change is also reported to ParentConfig under this
        /// item's key.
        /// </summary>
        void pbag_SetValue(object sender, PropertySpecEventArgs e)
        {
            CacheImage(e.Value, e.Property.Name, false);
            SynchronizeRow();
            SetValue(e.Property.Name, e.Value);
            if (e.Property.Name == _TABINDEX)
                ParentConfig.registerReorder(ItemKey);
        }


        /// <summary>
        /// Saves an Image value as a PNG and returns the path. It returns "" when the value is not
        /// an Image or the property is not one of the six picture properties. An existing file at
        /// the same path is overwritten, and the target folder is not created here.
        /// </summary>
        private String CacheImage(object eValue, string ePropertyName, Boolean copyToDesktop)
        {
            if (eValue is Image)
            {
                Image im = (Image)eValue;
                string folder = "";
                if (copyToDesktop)
                {
                    // The desktop copy is the one Edit opens, which keeps the theme folder's file
                    // out of that step.
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                }
                else
                    folder = String.Format(@"{0}Themes/{1}", AppDomain.CurrentDomain.BaseDirectory, Flavour.FlavourDesc);

                String imPath = "";
                if (ePropertyName == _IMAGE || ePropertyName == _BACKIMAGE)
                {
                    // With cKey "btnOk", BackgroundImage saves to folder/btnOk_bg.png and Image
                    // saves to folder/btnOk.png.
                    imPath = String.Format(@"{0}/{1}{2}.png", folder, cKey, (ePropertyName == _BACKIMAGE ? "_bg" : ""));
                    im.Save(imPath, ImageFormat.Png);
                }

                if (ePropertyName == _IMAGE2 || ePropertyName == _BACKIMAGE2)
                {
                    // Here BackgroundImage2 gives btnOk_bg2.png and Image2 gives btnOk_2.png. The
                    // third pair below follows the same pattern with "_bg3" and "_3".
                    imPath = String.Format(@"{0}/{1}{2}.png", folder, cKey, (ePropertyName == _BACKIMAGE2 ? "_bg2" : "_2"));
                    im.Save(imPath, ImageFormat.Png);
                }

                if (ePropertyName == _IMAGE3 || ePropertyName == _BACKIMAGE3)
                {
                    imPath = String.Format(@"{0}/{1}{2}.png", folder, cKey, (ePropertyName == _BACKIMAGE3 ? "_bg3" : "_3"));
                    im.Save(imPath, ImageFormat.Png);
                }

                return imPath;
            }

            return "";
        }

        /// <summary>
        /// Public entry point to the same control-and-row update the bag uses. It skips
        /// pbag_SetValue's picture caching and its TabIndex reorder registration.
        /// </summary>
        public void SetPropertyValue(String pName, Object o)
        {
            SynchronizeRow();
            SetValue(pName, o);
        }

        /// <summary>
        /// Central writer for all properties. Each case first writes the row, if one exists: a
        /// serialized form, or "" when isDefault says the value is the default. It then applies the
        /// value to the control. An unrecognised name changes nothing.
        /// </summary>
        void SetValue(String pName, Object o)
        {
            switch (pName)
            {
                case _TOOLTIP:
                    // Storing "" for a default value keeps the column non-null. DeserializeAll
                    // will still apply it on reload.
                    if (configRow != null)
                        configRow.ToolTip = (isDefault(o, pName) ? "" : o.ToString());
                    if (MasterControl is TabPage)
                    {
                        ((TabPage)MasterControl).ToolTipText = o.ToString();
                    }
                    else
                        if (ParentConfig.toolTip != null)
                    {
                        ParentConfig.toolTip.SetToolTip(MasterControl, o.ToString());
                    }
                    break;

                case _ALIGN:
                    if (configRow != null)
                    {
                        // The runtime type of the value decides which text format the row
                        // receives.
                        if (o is HorizontalAlignment)
                            configRow.TextAlign = isDefault(o, pName) ? "" : SerializeHorizontalAlignment((HorizontalAlignment)o);
                        else
                            if (o is ContentAlignment)
                            {
                                configRow.TextAlign = isDefault(o, pName) ? "" : SerializeContentAlignment((ContentAlignment)o);
                            }
                    }

                    // The control side picks its branch from the property's declared type. Both
                    // branches set the value as given, and any other TextAlign type is left
                    // unchanged.
                    PropertyDescriptor pd1 = TypeDescriptor.GetProperties(MasterControl)[_ALIGN];
                    if (pd1.PropertyType == typeof(HorizontalAlignment))
                    {
                        MasterControl.GetType().GetProperty(_ALIGN).SetValue(MasterControl, o, null);
                    }
                    else
                        if (pd1.PropertyType == typeof(ContentAlignment))
                        {
                            MasterControl.GetType().GetProperty(_ALIGN).SetValue(MasterControl, o, null);
                        }
                    break;

                case _IMAGE:
                    // Pictures get no isDefault check: any non-null image stores "1" and null
                    // stores "0". The PNG itself is written by CacheImage, not by this case.
                    if (o == null)
                    {
                        if (configRow != null)
                            configRow.Image = "0";
                    }
                    else
                        if (configRow != null)
                            configRow.Image = "1";
                    MasterControl.GetType().GetProperty(_IMAGE).SetValue(MasterControl, o, null);
                    break;

                case _IMAGE2:
                    if (o == null)
                    {
                        if (configRow != null)
                            configRow.Image2 = "0";
                    }
                    else
                        if (configRow != null)
                            configRow.Image2 = "1";
                    MasterControl.GetType().GetProperty(_IMAGE2).SetValue(MasterControl, o, null);
                    break;

                case _IMAGE3:
                    if (o == null)
                    {
                        if (configRow != null)
                            configRow.Image3 = "0";
                    }
                    else
                        if (configRow != null)
                            configRow.Image3 = "1";
                    MasterControl.GetType().GetProperty(_IMAGE3).SetValue(MasterControl, o, null);
                    break;

                case _BACKIMAGE:
                    if (o == null)
                    {
                        if (configRow != null)
                            configRow.BackgroundImage = "0";
                    }
                    else
                        if (configRow != null)
                            configRow.BackgroundImage = "1";

                    MasterControl.GetType().GetProperty(_BACKIMAGE).SetValue(MasterControl, o, null);
                    break;

                case _BACKIMAGE2:
                    if (o == null)
                    {
                        if (configRow != null)
                            configRow.BackgroundImage2 = "0";
                    }
                    else
                        if (configRow != null)
                            configRow.BackgroundImage2 = "1";

                    MasterControl.GetType().GetProperty(_BACKIMAGE2).SetValue(MasterControl, o, null);
                    break;

                case _BACKIMAGE3:
                    if (o == null)
                    {
                        if (configRow != null)
                            configRow.BackgroundImage3 = "0";
                    }
                    else
                        if (configRow != null)
                            configRow.BackgroundImage3 = "1";

                    MasterControl.GetType().GetProperty(_BACKIMAGE3).SetValue(MasterControl, o, null);
                    break;

                case _TEXT:
                    if (configRow != null)
                        configRow.Text = (isDefault(o, pName) ? "" : o.ToString());
                    // The assignment is skipped when the text is already the same.
                    if (MasterControl.Text != o.ToString())
                    {
                        MasterControl.Text = o.ToString();
                    }
                    break;

                case _FONT:
                    if (configRow != null)
                        configRow.Font = (isDefault(o, pName) ? "" : SerializeFont((Font)o));
                    // Font has no == operator, so this compares references. An equal but separate
                    // Font object is still assigned.
                    if (MasterControl.Font != (Font)o)
                    {
                        MasterControl.Font = (Font)o;
                    }
                    break;

                case _BACKCOLOUR:
                    if (configRow != null)
                        configRow.BackColor = (isDefault(o, pName) ? "" : SerializeColour((Color)o));
                    // Color equality also compares how a colour was made. A named colour and the
                    // same ARGB built with FromArgb count as different and trigger an assignment.
                    if (MasterControl.BackColor != (Color)o)
                    {
                        MasterControl.BackColor = (Color)o;
                    }
                    break;

                case _FORECOLOUR:
                    if (configRow != null)
                        configRow.ForeColor = (isDefault(o, pName) ? "" : SerializeColour((Color)o));
                    if (MasterControl.ForeColor != (Color)o)
                    {
                        MasterControl.ForeColor = (Color)o;
                    }
                    break;

                case _LOCATION:
                    if (configRow != null)
                        configRow.Location = (isDefault(o, pName) ? "" : SerializeLocation((Point)o));
                    if (MasterControl.Location != (Point)o)
                    {
                        MasterControl.Location = (Point)o;
                    }
                    break;

                case _SIZE:
                    if (configRow != null)
                        configRow.Size = (isDefault(o, pName) ? "" : SerializeSize((Size)o));
                    if (MasterControl.Size != (Size)o)
                    {
                        MasterControl.Size = (Size)o;
                    }
                    break;

                case _ANCHOR:
                    if (configRow != null)
                        configRow.Anchor = (isDefault(o, pName) ? "" : SerializeAnchor((AnchorStyles)o));
                    if (MasterControl.Anchor != (AnchorStyles)o)
                    {
                        MasterControl.Anchor = (AnchorStyles)o;
                    }
                    break;

                case _DOCK:
                    if (configRow != null)
                        configRow.Dock = (isDefault(o, pName) ? "" : SerializeDock((DockStyle)o));
                    if (MasterControl.Dock != (DockStyle)o)
                    {
                        MasterControl.Dock = (DockStyle)o;
                    }
                    break;

                case _VISIBLE:
                    if (configRow != null)
                        configRow.Visible = (isDefault(o, pName) ? "" : SerializeBoolean((bool)o));
                    if (MasterControl.Visible != (bool)o)
                    {
                        MasterControl.Visible = (bool)o;
                    }
                    break;

                case _TABINDEX:
                    if (configRow != null)
                        configRow.TabIndex = (isDefault(o, pName) ? "" : o.ToString());
                    // The unboxing cast needs a boxed int. The row keeps the decimal text, for
                    // example 3 becomes "3", which DeserializeAll parses back.
                    if (MasterControl.TabIndex != (int)o)
                    {
                        MasterControl.TabIndex = (int)o;
                    }
                    break;

                case _MARGIN:
                    if (configRow != null)
                        configRow.Margin = (isDefault(o, pName) ? "" : SerializePadding((Padding)o));
                    if (MasterControl.Margin != (Padding)o)
                    {
                        MasterControl.Margin = (Padding)o;
                    }
                    break;

                case _PADDING:
                    if (configRow != null)
                        configRow.Padding = (isDefault(o, pName) ? "" : SerializePadding((Padding)o));
                    if (MasterControl.Padding != (Padding)o)
                    {
                        MasterControl.Padding = (Padding)o;
                    }
                    break;

                case _BACKIMAGELAYOUT:
                    // The serializer's cast to ImageLayout requires that exact enum. The control
                    // is then updated by reflection.
                    if (configRow != null)
                        configRow.BackgroundImageLayout = (isDefault(o, pName) ? "" : SerializeImageLayout((ImageLayout)o));
                    MasterControl.GetType().GetProperty(_BACKIMAGELAYOUT).SetValue(MasterControl, o, null);
                    break;

                case _BORDERSTYLE:
                    if (configRow != null)
                        configRow.BorderStyle = (isDefault(o, pName) ? "" : SerializeBorderStyle((BorderStyle)o));
                    // BorderStyle is not a member of Control, so the control is set by reflection
                    // on its runtime type.
                    MasterControl.GetType().GetProperty(_BORDERSTYLE).SetValue(MasterControl, o, null);
                    break;

                case _ACCTEXT:
                    if (configRow != null)
                        configRow.AccessibleDescription = (isDefault(o, pName) ? "" : o.ToString());
                    // The value is written to the row even though this property never appears in
                    // the bag. DeserializeAll restores it by reflection.
                    if (MasterControl.AccessibleDescription != o.ToString())
                    {
                        MasterControl.AccessibleDescription = o.ToString();
                    }
                    break;
            }
        }
    }
}
