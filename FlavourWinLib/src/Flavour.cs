using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;

namespace FlavourWinLib
{
	public delegate void FlavourSwitchedHandler(object sender, EventArgs e);

	/// <summary>
	/// Summary description for Flavour.
	/// </summary>
	public class Flavour
	{
		public static ArrayList AllFlavours;
		public static string FlavourDesc;

		//#### Events  ####
		public static event FlavourSwitchedHandler FlavourSwitched;

		
		public static void SetFlavour(string flavourDesc)
		{
			FlavourDesc=flavourDesc;
			getFlavourDetail();
		}
		/// <summary>
		/// Rescans the theme folders without changing the selection, then notifies listeners.
		/// </summary>
		public static void RefreshFlavour()
		{
			getFlavourDetail();
			if(FlavourSwitched!=null)
				FlavourSwitched(null,new EventArgs());
		}
		
        public static void SwitchFlavour(string flavourDesc)
		{
			// The default theme maps to an empty name, for which no folder is created.
			if(flavourDesc=="XP Blue (Default)")
				FlavourDesc="";
			else
				FlavourDesc=flavourDesc;
			getFlavourDetail();
			if(FlavourSwitched!=null)
				FlavourSwitched(null,new EventArgs());
		}
		
		private static void getFlavourDetail()
		{
			
			string themeDir=string.Format("{0}Themes",AppDomain.CurrentDomain.BaseDirectory);
			string flavourDir=string.Format("{0}Flavours",AppDomain.CurrentDomain.BaseDirectory);
			// An older "Flavours" folder has its .img files renamed to .png and is moved to
			// "Themes", so this runs only once; where "Themes" is there already, it is left alone.
			if(Directory.Exists(flavourDir) && !Directory.Exists(themeDir))
			{
				//This is mainly to make the solution work with binaries with older version
				DirectoryInfo dir1=new DirectoryInfo(flavourDir);
				foreach(DirectoryInfo dir2 in dir1.GetDirectories())
				{
					foreach (FileInfo oldFile in dir2.GetFiles("*.img"))
					{
						oldFile.MoveTo(oldFile.FullName.Replace(".img",".png"));
					}
				}
				dir1.MoveTo(themeDir);

			}
			// Determine whether the directory exists.
			if (!Directory.Exists(themeDir)) 
			{
				Directory.CreateDirectory(themeDir);
			}

			// Rebuilt from the subfolders on every call; a selected theme with no folder gets one
			// so it is listed.
			AllFlavours=new ArrayList();
			//Gets information about all subdirectories
			DirectoryInfo di = new DirectoryInfo(themeDir);
			foreach (System.IO.DirectoryInfo d in di.GetDirectories()) 
				AllFlavours.Add(d.Name);
			if(!AllFlavours.Contains(FlavourDesc)&& FlavourDesc!="")
			{
				AllFlavours.Add(FlavourDesc);
				di.CreateSubdirectory(FlavourDesc);
			}
		}

		public static void Rename(string oldName,string newName)
		{
			//Physically rename the directory
			string oldDir=string.Format("{0}Themes\\{1}",AppDomain.CurrentDomain.BaseDirectory, oldName);
			string newDir=string.Format("{0}Themes\\{1}",AppDomain.CurrentDomain.BaseDirectory, newName);
			DirectoryInfo dir=new DirectoryInfo(oldDir);
			dir.MoveTo(newDir);
			// Names in memory change after the folder move, so a failing MoveTo leaves them on
			// oldName.
			if(FlavourDesc==oldName)
				FlavourDesc=newName;
			if(AllFlavours.Contains(oldName))
				AllFlavours[AllFlavours.IndexOf(oldName)]=newName;
		}

	}

}
