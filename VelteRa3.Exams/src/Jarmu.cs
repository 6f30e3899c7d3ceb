/*
 * Describes one vehicle under test and builds its tree of axles, brakes, brake sides and work
 * points from three XML documents: a work sheet, the local settings and a dictionary. The
 * three-document constructor hands them to AdatokMunkalaprol, which reads the vehicle node of the
 * last exam, maps the category code to a Category, and builds axles lettered from 'A'. For each
 * axle it creates the service and parking brakes with their sides, reads the brake-tester
 * settings, and sets pressure limits through MeresUtil. It ends with SetMunkapontok, which callers
 * can run again later to rebuild the work points. Category-dependent rules sit in private switch
 * tables, so `kategoria` and `hatargorbeKod` must be loaded before the axle loop runs.
 */
using VelteRa.Common;
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace VelteRa3.Exams
{
	/// <summary>
	/// Public fields are filled by AdatokMunkalaprol or set directly by callers; the parameterless
	/// constructor leaves every field at its initial value and builds no axles.
	/// </summary>
	public class Jarmu
	{
		public DateTime elsoNyilvantartasbaVetel;

		/// <summary>
		/// Set to true only by the loader, when the service brake code is "01905"; nothing shown
		/// here resets it to false.
		/// </summary>
		public bool hidropneumatikus;

		public bool rugosonNincsMerocsonk;

		public bool osszkerekes;

		public bool fekMinositve;

		public bool lengesMinositve;

		public bool sperrDifi;

		public bool szolgaltato;

		public bool veteran;

		public bool oktato;

		public bool verseny;

		public bool kmSzamlaloHibas;

		public bool ABS;

		public int kmOraAllas;

		public int tengelyszam;

		public int nyeregTerheles;

		public int sajatTomeg;

		public int ossztomeg;

		public int peres;

		public int evjarat;

		public double Pterv;

		public double lsz;

		public double lsze;

		public double lsze_r;

		public double ae;

		public double ae_r;

		public double ktt;

		public double ktd;

		public bool fekMeresKameraval;

		public bool fekMeresMukodtetoEroNelkul;

		/// <summary>
		/// True when the settings contain a FUNKCIO element with SORSZAM '24'; emiFoto works the
		/// same way with '25'.
		/// </summary>
		public bool fekFoto;

		public bool emiFoto;

		public bool menteniKell;

		public string rendszam = "";

		public string alvazszam = "";

		public string gyartmany = "";

		public string tipus = "";

		public string kereskedelmiMegnevezes = "";

		public string gyartmanyKBAkod = "";

		public string tipusKBAkod = "";

		public string jarmuFajtaKod = "";

		/// <summary>
		/// The raw code as read from the work sheet; `kategoria` holds the Category that
		/// GetKategoria maps it to.
		/// </summary>
		public string kategoriaKod = "";

		public string uzemiFekKod = "";

		public string fekSzervoKod = "";

		public string rogzitoFekKod = "";

		/// <summary>
		/// A non-empty value makes `hatosagi` true, which decides whether the loader reads the
		/// per-axle P1..F3 values.
		/// </summary>
		public string hatargorbeKod = "";

		public Qualification uzemiFekMinosites;

		public Qualification rogzitoFekMinosites;

		public Qualification oktatoFekMinosites;

		public Qualification fekMinosites;

		public Qualification lengesMinosites;

		public Category kategoria;

		/// <summary>
		/// Keyed by axle letter starting at 'A'; the loader clears it before building axles, and
		/// SetMunkapontok walks all of its values.
		/// </summary>
		public Dictionary<char, Tengely> tengelyek = new Dictionary<char, Tengely>();

		public string megszakitasHelye = "";

		public string fekMeresMukodtetoEroForras = "V";

		public double felsoMunkapontHelye = 0.8;

		public double kivarasMunkaponton = 1.0;

		public int csuszolapHossz = 600;

		/// <summary>
		/// A category name shorter than two characters, such as T, is returned whole.
		/// </summary>
		public string foKategoria => kategoria.ToString().Substring(0, Math.Min(2, kategoria.ToString().Length));

		/// <summary>
		/// True only for L3, L5 and L7, the categories GetOldalak gives a single Bike side on every
		/// axle.
		/// </summary>
		public bool motorkerekpar
		{
			get
			{
				if (!new List<Category>
				{
					Category.L3,
					Category.L5,
					Category.L7
				}.Contains(kategoria))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// L4 and L6 are the categories whose axle 'A' gets a single Bike side in GetOldalak, while
		/// their other axles get left and right sides.
		/// </summary>
		public bool trike
		{
			get
			{
				if (!new List<Category>
				{
					Category.L4,
					Category.L6
				}.Contains(kategoria))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// True only for L8 and L9; a new list is built on every read, so the check does no
		/// caching.
		/// </summary>
		public bool quad
		{
			get
			{
				if (!new List<Category>
				{
					Category.L8,
					Category.L9
				}.Contains(kategoria))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Membership test against a fixed set of twelve categories; anything else, including None,
		/// gives false.
		/// </summary>
		public bool szemelyKisteherUtanfuto
		{
			get
			{
				if (!new List<Category>
				{
					Category.M1,
					Category.M2,
					Category.M2_9,
					Category.M2_9_1,
					Category.O1,
					Category.O1_1,
					Category.O1_15,
					Category.T,
					Category.T_1,
					Category.C,
					Category.C_1,
					Category.C_1_1
				}.Contains(kategoria))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Only the exact empty string gives false, so a null `hatargorbeKod` also counts as true
		/// here.
		/// </summary>
		public bool hatosagi
		{
			get
			{
				if (!(hatargorbeKod == ""))
				{
					return true;
				}
				return false;
			}
		}

		public Jarmu()
		{
		}

		public Jarmu(XmlDocument munkalap, XmlDocument konfig, XmlDocument szotar)
		{
			AdatokMunkalaprol(munkalap, konfig, szotar);
		}

		/// <summary>
		/// Maps a work-sheet category code to a Category, with several codes sharing one result;
		/// for example "20101", "20102" and "00201" all give L3. Any code not listed, including an
		/// empty one, gives None.
		/// </summary>
		private Category GetKategoria(string kategoriaKod)
		{
			Category result = Category.None;
			switch (kategoriaKod)
			{
			case "00205":
				result = Category.M1;
				break;
			case "00211":
				result = Category.O1;
				break;
			case "00208":
				result = Category.M3;
				break;
			case "00209":
				result = Category.N1;
				break;
			case "00210":
				result = Category.N2;
				break;
			case "00212":
				result = Category.O1_1;
				break;
			case "00213":
				result = Category.O2;
				break;
			case "00214":
				result = Category.O3;
				break;
			case "00215":
				result = Category.O4;
				break;
			case "00216":
				result = Category.O4_1;
				break;
			case "00217":
				result = Category.T;
				break;
			case "00218":
				result = Category.C;
				break;
			case "00219":
				result = Category.R;
				break;
			case "00220":
				result = Category.S;
				break;
			case "20101":
			case "20102":
			case "00201":
				result = Category.L3;
				break;
			case "20201":
			case "20202":
			case "00202":
				result = Category.L4;
				break;
			case "20310":
			case "20311":
			case "20312":
			case "20320":
			case "20321":
			case "20322":
			case "20330":
			case "20331":
			case "20332":
			case "00203":
				result = Category.L5;
				break;
			case "00249":
			case "00250":
			case "00251":
			case "00252":
			case "00253":
			case "00254":
			case "00255":
			case "00256":
			case "00257":
			case "00204":
				result = Category.L7;
				break;
			case "00206":
				result = Category.M2;
				break;
			case "00207":
				result = Category.M3_1;
				break;
			case "22301":
			case "22302":
			case "00223":
				result = Category.T2;
				break;
			case "22401":
			case "22402":
			case "00224":
				result = Category.T2_1;
				break;
			case "22501":
			case "22502":
			case "00225":
				result = Category.T2_2;
				break;
			case "22061":
			case "22601":
			case "22602":
			case "22610":
			case "22611":
			case "22612":
			case "22620":
			case "22621":
			case "22622":
			case "22630":
			case "22631":
			case "22632":
			case "00226":
				result = Category.T3;
				break;
			case "00227":
				result = Category.T5;
				break;
			case "22901":
			case "22902":
			case "00229":
				result = Category.L6;
				break;
			case "23010":
			case "23021":
			case "23022":
			case "00230":
				result = Category.L8;
				break;
			case "23111":
			case "23112":
			case "23121":
			case "23122":
			case "23131":
			case "23132":
			case "00231":
				result = Category.L9;
				break;
			case "00228":
				result = Category.L10;
				break;
			case "02320":
			case "00232":
				result = Category.C_2;
				break;
			case "02330":
			case "00233":
				result = Category.C_3;
				break;
			case "02340":
			case "00234":
				result = Category.C_4;
				break;
			case "02350":
			case "00235":
				result = Category.C_5;
				break;
			case "02360":
			case "00236":
				result = Category.C_6;
				break;
			case "02370":
			case "00237":
				result = Category.C_7;
				break;
			case "02380":
			case "00238":
				result = Category.C_8;
				break;
			case "02390":
			case "00239":
				result = Category.C_9;
				break;
			case "02400":
			case "00240":
				result = Category.C_10;
				break;
			case "02410":
			case "00241":
				result = Category.C_11;
				break;
			case "02420":
			case "00242":
				result = Category.C_12;
				break;
			case "02430":
			case "00243":
				result = Category.C_13;
				break;
			case "24401":
			case "24402":
			case "00244":
				result = Category.O1_2;
				break;
			case "24501":
			case "24502":
			case "00245":
				result = Category.O1_21;
				break;
			case "24601":
			case "24602":
			case "00246":
				result = Category.O1_3;
				break;
			case "24701":
			case "24702":
			case "24710":
			case "24711":
			case "24712":
			case "24720":
			case "24721":
			case "24722":
			case "24730":
			case "24731":
			case "24732":
			case "00247":
				result = Category.O1_35;
				break;
			case "00248":
				result = Category.O3_2;
				break;
			default:
				result = Category.None;
				break;
			}
			return result;
		}

		/// <summary>
		/// Gives back one code per Category, but it is not the exact inverse of GetKategoria. For
		/// example, M2_9 gives "00205", which GetKategoria turns back into M1, and N3 gives
		/// "00209", which maps back to N1. None and unlisted values give an empty string.
		/// </summary>
		private string GetKategoriaKod(Category kategoria)
		{
			string result = "";
			switch (kategoria)
			{
			case Category.None:
				result = "";
				break;
			case Category.M1:
				result = "00205";
				break;
			case Category.M2:
				result = "00206";
				break;
			case Category.M2_9:
				result = "00205";
				break;
			case Category.M2_9_1:
				result = "00205";
				break;
			case Category.M3_1:
				result = "00207";
				break;
			case Category.M3:
				result = "00208";
				break;
			case Category.N1:
				result = "00209";
				break;
			case Category.N2:
				result = "00210";
				break;
			case Category.N3:
				result = "00209";
				break;
			case Category.N3_5:
				result = "00209";
				break;
			case Category.N3_55:
				result = "00209";
				break;
			case Category.N3_6:
				result = "00209";
				break;
			case Category.O1:
				result = "00211";
				break;
			case Category.O1_1:
				result = "00212";
				break;
			case Category.O1_15:
				result = "00211";
				break;
			case Category.O2:
				result = "00213";
				break;
			case Category.O3:
				result = "00214";
				break;
			case Category.O3_1:
				result = "00213";
				break;
			case Category.O4:
				result = "00215";
				break;
			case Category.O4_1:
				result = "00216";
				break;
			case Category.O4_2:
				result = "00215";
				break;
			case Category.O4_3:
				result = "00215";
				break;
			case Category.O4_4:
				result = "00215";
				break;
			case Category.O4_4_1:
				result = "00215";
				break;
			case Category.O4_5:
				result = "00215";
				break;
			case Category.O4_5_1:
				result = "00215";
				break;
			case Category.O4_5_2:
				result = "00215";
				break;
			case Category.O4_5_3:
				result = "00215";
				break;
			case Category.O4_5_4:
				result = "00215";
				break;
			case Category.T:
				result = "00217";
				break;
			case Category.T_1:
				result = "00217";
				break;
			case Category.C:
				result = "00218";
				break;
			case Category.C_1:
				result = "00218";
				break;
			case Category.C_1_1:
				result = "00218";
				break;
			case Category.R:
				result = "00219";
				break;
			case Category.R_2:
				result = "00219";
				break;
			case Category.R_3:
				result = "00219";
				break;
			case Category.S:
				result = "00220";
				break;
			case Category.S_1:
				result = "00220";
				break;
			case Category.S_2:
				result = "00220";
				break;
			case Category.S_2_1:
				result = "00220";
				break;
			case Category.S_3:
				result = "00220";
				break;
			case Category.S_3_1:
				result = "00220";
				break;
			case Category.S_4:
				result = "00220";
				break;
			case Category.S_4_1:
				result = "00220";
				break;
			case Category.L3:
				result = "00201";
				break;
			case Category.L4:
				result = "00202";
				break;
			case Category.L5:
				result = "00203";
				break;
			case Category.L7:
				result = "00204";
				break;
			case Category.L6:
				result = "00229";
				break;
			case Category.L8:
				result = "00230";
				break;
			case Category.L9:
				result = "00231";
				break;
			case Category.L10:
				result = "00228";
				break;
			case Category.O1_2:
				result = "00244";
				break;
			case Category.O1_21:
				result = "00245";
				break;
			case Category.O1_3:
				result = "00246";
				break;
			case Category.O1_35:
				result = "00247";
				break;
			case Category.O3_2:
				result = "00248";
				break;
			case Category.T2:
				result = "00223";
				break;
			case Category.T2_1:
				result = "00224";
				break;
			case Category.T2_2:
				result = "00225";
				break;
			case Category.T3:
				result = "00226";
				break;
			case Category.T5:
				result = "00227";
				break;
			case Category.C_2:
				result = "00232";
				break;
			case Category.C_3:
				result = "00233";
				break;
			case Category.C_4:
				result = "00234";
				break;
			case Category.C_5:
				result = "00235";
				break;
			case Category.C_6:
				result = "00236";
				break;
			case Category.C_7:
				result = "00237";
				break;
			case Category.C_8:
				result = "00238";
				break;
			case Category.C_9:
				result = "00239";
				break;
			case Category.C_10:
				result = "00240";
				break;
			case Category.C_11:
				result = "00241";
				break;
			case Category.C_12:
				result = "00242";
				break;
			case Category.C_13:
				result = "00243";
				break;
			default:
				result = "";
				break;
			}
			return result;
		}

		private int GetTengelySzam(Category kategoria)
		{
			int result = 0;
			switch (kategoria)
			{
			case Category.None:
				result = 0;
				break;
			case Category.M1:
			case Category.M2:
			case Category.M2_9:
			case Category.M2_9_1:
			case Category.M3_1:
			case Category.M3:
			case Category.N1:
			case Category.N2:
				result = 2;
				break;
			case Category.N3:
			case Category.N3_5:
			case Category.N3_55:
			case Category.N3_6:
				result = 3;
				break;
			case Category.O1:
			case Category.O1_1:
			case Category.O1_15:
			case Category.O2:
			case Category.O3:
				result = 2;
				break;
			case Category.O3_1:
				result = 3;
				break;
			case Category.O4:
			case Category.O4_1:
				result = 2;
				break;
			case Category.O4_2:
			case Category.O4_3:
			case Category.O4_4:
				result = 3;
				break;
			case Category.O4_4_1:
			case Category.O4_5:
				result = 4;
				break;
			case Category.O4_5_1:
				result = 5;
				break;
			case Category.O4_5_2:
				result = 2;
				break;
			case Category.O4_5_3:
			case Category.O4_5_4:
				result = 3;
				break;
			case Category.T:
				result = 1;
				break;
			case Category.T_1:
				result = 2;
				break;
			case Category.C:
				result = 1;
				break;
			case Category.C_1:
			case Category.C_1_1:
			case Category.R:
				result = 2;
				break;
			case Category.R_2:
				result = 1;
				break;
			case Category.R_3:
			case Category.S:
				result = 2;
				break;
			case Category.S_1:
				result = 3;
				break;
			case Category.S_2:
				result = 2;
				break;
			case Category.S_2_1:
				result = 3;
				break;
			case Category.S_3:
			case Category.S_3_1:
				result = 1;
				break;
			case Category.S_4:
				result = 2;
				break;
			case Category.S_4_1:
				result = 3;
				break;
			case Category.L3:
			case Category.L4:
			case Category.L5:
			case Category.L7:
			case Category.L6:
			case Category.L8:
			case Category.L9:
				result = 2;
				break;
			case Category.L10:
			case Category.O1_2:
			case Category.O1_21:
			case Category.O1_3:
			case Category.O1_35:
			case Category.O3_2:
			case Category.T2:
			case Category.T2_1:
			case Category.T2_2:
			case Category.T3:
			case Category.T5:
			case Category.C_2:
			case Category.C_3:
			case Category.C_4:
			case Category.C_5:
			case Category.C_6:
			case Category.C_7:
			case Category.C_8:
			case Category.C_9:
				result = 2;
				break;
			case Category.C_10:
			case Category.C_11:
			case Category.C_12:
			case Category.C_13:
				result = 1;
				break;
			default:
				result = 2;
				break;
			}
			return result;
		}

		/// <summary>
		/// Lists the wheel sides an axle's brake gets. None and unlisted values give an empty list,
		/// so the brakes built for such a vehicle have no sides and no work points.
		/// </summary>
		private List<Side> GetOldalak(Category kategoria, char tengelyJelzes)
		{
			List<Side> list = new List<Side>();
			switch (kategoria)
			{
			case Category.None:
			default:
				break;
			case Category.M1:
			case Category.M2:
			case Category.M2_9:
			case Category.M2_9_1:
			case Category.M3_1:
			case Category.M3:
			case Category.N1:
			case Category.N2:
			case Category.N3:
			case Category.N3_5:
			case Category.N3_55:
			case Category.N3_6:
			case Category.O1:
			case Category.O1_1:
			case Category.O1_15:
			case Category.O2:
			case Category.O3:
			case Category.O3_1:
			case Category.O4:
			case Category.O4_1:
			case Category.O4_2:
			case Category.O4_3:
			case Category.O4_4:
			case Category.O4_4_1:
			case Category.O4_5:
			case Category.O4_5_1:
			case Category.O4_5_2:
			case Category.O4_5_3:
			case Category.O4_5_4:
			case Category.T:
			case Category.T_1:
			case Category.C:
			case Category.C_1:
			case Category.C_1_1:
			case Category.R:
			case Category.R_2:
			case Category.R_3:
			case Category.S:
			case Category.S_1:
			case Category.S_2:
			case Category.S_2_1:
			case Category.S_3:
			case Category.S_3_1:
			case Category.S_4:
			case Category.S_4_1:
			case Category.L8:
			case Category.L9:
			case Category.L10:
			case Category.O1_2:
			case Category.O1_21:
			case Category.O1_3:
			case Category.O1_35:
			case Category.O3_2:
			case Category.T2:
			case Category.T2_1:
			case Category.T2_2:
			case Category.T3:
			case Category.T5:
			case Category.C_2:
			case Category.C_3:
			case Category.C_4:
			case Category.C_5:
			case Category.C_6:
			case Category.C_7:
			case Category.C_8:
			case Category.C_9:
			case Category.C_10:
			case Category.C_11:
			case Category.C_12:
			case Category.C_13:
				list.Add(Side.Left);
				list.Add(Side.Right);
				break;
			case Category.L3:
			case Category.L5:
			case Category.L7:
				list.Add(Side.Bike);
				break;
			case Category.L4:
			case Category.L6:
				// The L4/L6 split: axle 'A' is treated as a single track with one Bike side, while
				// every later axle gets left and right sides.
				if (tengelyJelzes == 'A')
				{
					list.Add(Side.Bike);
					break;
				}
				list.Add(Side.Left);
				list.Add(Side.Right);
				break;
			}
			return list;
		}

		/// <summary>
		/// Each category has a string with one digit per axle, in axle order, and the digit is the
		/// group number of that axle. N3_55 has "123", so axle 'C' is in group 3, while O4_2 has
		/// "112", so axles A and B share group 1. Unlisted categories use "123456789", which gives
		/// each axle up to 'I' its own group; None gives 0.
		/// </summary>
		private int GetTengelyCsoport(Category kategoria, char tengelyJelzes)
		{
			int result = 0;
			string text = "";
			switch (kategoria)
			{
			case Category.M1:
			case Category.M2:
			case Category.M2_9:
			case Category.M2_9_1:
			case Category.M3_1:
			case Category.M3:
			case Category.N1:
			case Category.N2:
				text = "12";
				break;
			case Category.N3:
			case Category.N3_5:
				text = "122";
				break;
			case Category.N3_55:
			case Category.N3_6:
				text = "123";
				break;
			case Category.O1:
			case Category.O1_1:
			case Category.O1_15:
			case Category.O2:
			case Category.O3:
				text = "12";
				break;
			case Category.O3_1:
				text = "122";
				break;
			case Category.O4:
			case Category.O4_1:
				text = "12";
				break;
			case Category.O4_2:
				text = "112";
				break;
			case Category.O4_3:
			case Category.O4_4:
				text = "122";
				break;
			case Category.O4_4_1:
				text = "1122";
				break;
			case Category.O4_5:
				text = "1222";
				break;
			case Category.O4_5_1:
				text = "11222";
				break;
			case Category.O4_5_2:
				text = "12";
				break;
			case Category.O4_5_3:
			case Category.O4_5_4:
				text = "122";
				break;
			case Category.T:
				text = "1";
				break;
			case Category.T_1:
				text = "11";
				break;
			case Category.C:
				text = "1";
				break;
			case Category.C_1:
				text = "11";
				break;
			case Category.C_1_1:
			case Category.R:
				text = "12";
				break;
			case Category.R_2:
				text = "1";
				break;
			case Category.R_3:
				text = "11";
				break;
			case Category.S:
				text = "12";
				break;
			case Category.S_1:
				text = "122";
				break;
			case Category.S_2:
				text = "11";
				break;
			case Category.S_2_1:
				text = "111";
				break;
			case Category.S_3:
			case Category.S_3_1:
				text = "1";
				break;
			case Category.S_4:
				text = "11";
				break;
			case Category.S_4_1:
				text = "111";
				break;
			case Category.L3:
			case Category.L4:
			case Category.L5:
			case Category.L7:
			case Category.L6:
			case Category.L8:
			case Category.L9:
				text = "12";
				break;
			case Category.None:
				break;
			default:
				text = "123456789";
				break;
			}
			if (text != "")
			{
				// Converts the axle letter to a 1-based position: 'A' (65) gives 1 and 'B' gives
				// 2.
				int num = tengelyJelzes - 64;
				// An axle beyond the length of the string, such as 'D' with "12", keeps the result
				// 0.
				if (text.Length >= num)
				{
					// Subtracting '0' (48) turns the digit character into its number; '2' gives 2.
					result = text[num - 1] - 48;
				}
			}
			return result;
		}

		/// <summary>
		/// Fills the vehicle from the last VIZSGALAT of the work sheet. With a null work sheet or
		/// dictionary it returns at once, leaving all fields and `tengelyek` unchanged.
		/// </summary>
		private void AdatokMunkalaprol(XmlDocument munkalap, XmlDocument konfig, XmlDocument szotar)
		{
			if (munkalap == null || szotar == null)
			{
				return;
			}
			XmlNode xmlNode = munkalap.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU");
			_ = munkalap.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/ADATOK");
			rendszam = xmlNode.GetValueAsString("@RENDSZAM");
			alvazszam = xmlNode.GetValueAsString("@ALVAZSZAM");
			// The make's display name is looked up in the dictionary by the make code; the raw
			// code itself is kept in `gyartmanyKBAkod`.
			gyartmany = szotar.GetValueAsString("SZOTAR/GYARTMANY/ELEM[@ID = '" + xmlNode.GetValueAsString("@GYARTMANY_KOD") + "']/@MEGNEVEZES");
			gyartmanyKBAkod = xmlNode.GetValueAsString("@GYARTMANY_KOD");
			tipus = xmlNode.GetValueAsString("@TIPUS");
			tipusKBAkod = xmlNode.GetValueAsString("@TIPUS_KBA_KOD");
			kereskedelmiMegnevezes = xmlNode.GetValueAsString("@KERESKEDELMI_MEGNEVEZES");
			evjarat = xmlNode.GetValueAsInt32("@EVJARAT");
			elsoNyilvantartasbaVetel = xmlNode.GetValueAsDateTime("@ELSO_NYILVANTARTASBA_VETEL");
			jarmuFajtaKod = xmlNode.GetValueAsString("@JARMUFAJTA_KOD");
			kategoriaKod = xmlNode.GetValueAsString("@JARMUKATEGORIA_KOD");
			// An unknown code gives None, and the axle loop then gives every brake an empty side
			// list and every axle group 0.
			kategoria = GetKategoria(kategoriaKod);
			sajatTomeg = xmlNode.GetValueAsInt32("@SAJAT_TOMEG");
			ossztomeg = xmlNode.GetValueAsInt32("@OSSZTOMEG");
			kmOraAllas = xmlNode.GetValueAsInt32("@FUTOTT_KM");
			kmSzamlaloHibas = xmlNode.GetValueAsBoolean("@KM_SZAMLALO_HIBAS");
			nyeregTerheles = xmlNode.GetValueAsInt32("@NYEREGTERHELES");
			tengelyszam = xmlNode.GetValueAsInt32("@TENGELYSZAM");
			szolgaltato = xmlNode.GetValueAsBoolean("@SZOLGALTATO");
			oktato = xmlNode.GetValueAsBoolean("@OKTATO");
			veteran = xmlNode.GetValueAsBoolean("@VETERAN");
			verseny = xmlNode.GetValueAsBoolean("@VERSENY");
			uzemiFekKod = xmlNode.GetValueAsString("FEK/@UZEMI_FEK_KOD");
			fekSzervoKod = xmlNode.GetValueAsString("FEK/@FEKSZERVO_KOD");
			rogzitoFekKod = xmlNode.GetValueAsString("FEK/@ROGZITOFEK_KOD");
			ABS = xmlNode.GetValueAsBoolean("FEK/@ABS");
			osszkerekes = xmlNode.GetValueAsBoolean("FEK/@OSSZKEREKES");
			sperrDifi = xmlNode.GetValueAsBoolean("FEK/@SPERR");
			Pterv = xmlNode.GetValueAsDouble("FEK/@TERVEZESI_NYOMAS");
			// This must be read before the axle loop, because `hatosagi`, which depends on it, is
			// checked for each axle.
			hatargorbeKod = xmlNode.GetValueAsString("FEK/@HATARGORBE_SORSZAM");
			rugosonNincsMerocsonk = xmlNode.GetValueAsBoolean("FEK/@NINCS_MEROCSONK");
			ktt = xmlNode.GetValueAsDouble("FEK/@KT_TARCSAFEK");
			ktd = xmlNode.GetValueAsDouble("FEK/@KT_DOBFEK");
			lsze = xmlNode.GetValueAsDouble("FEK/@LSZE");
			lsze_r = xmlNode.GetValueAsDouble("FEK/@LSZE_ROGZ");
			ae = xmlNode.GetValueAsDouble("FEK/@AE");
			ae_r = xmlNode.GetValueAsDouble("FEK/@AE_ROGZ");
			// Only the presence of the FUNKCIO element matters; its content is not read.
			fekFoto = konfig.SelectSingleNode("KONFIG/LOKALIS/GEP/FUNKCIOK/FUNKCIO[@SORSZAM = '24']") != null;
			emiFoto = konfig.SelectSingleNode("KONFIG/LOKALIS/GEP/FUNKCIOK/FUNKCIO[@SORSZAM = '25']") != null;
			// Clearing first means a repeated load does not keep axles from an earlier load.
			tengelyek.Clear();
			for (int i = 0; i < tengelyszam; i++)
			{
				// Position 0 becomes 'A' and 1 becomes 'B'. The axle is given this vehicle, and
				// the later lookup of tengelyek['A'] relies on the axle having been placed in
				// `tengelyek`.
				Tengely tengely = new Tengely(Convert.ToChar(i + 65), this);
				XmlNode xmlNode2 = xmlNode.SelectSingleNode("FEK/TENGELY[@JELZES = '" + tengely.jelzes + "']");
				// An axle with no matching TENGELY element gets no brakes or tester settings, but
				// it still gets a shock absorber at the end of the loop.
				if (xmlNode2 != null)
				{
					tengely.kormanyzott = xmlNode2.GetValueAsBoolean("@KORMANYZOTT");
					tengely.hajtott = xmlNode2.GetValueAsBoolean("@HAJTOTT");
					// The XML marks drum brakes, so a disc brake is stored as the negation of
					// @DOBFEKES.
					tengely.tarcsafekes = !xmlNode2.GetValueAsBoolean("@DOBFEKES");
					tengely.tengelyCsoport = GetTengelyCsoport(kategoria, tengely.jelzes);
					// The P1/F1..P3/F3 pairs are read only when a limit-curve code is present;
					// otherwise they keep whatever values the axle starts with.
					if (hatosagi)
					{
						tengely.P1 = xmlNode2.GetValueAsDouble("@P1");
						tengely.F1 = xmlNode2.GetValueAsInt32("@F1");
						tengely.P2 = xmlNode2.GetValueAsDouble("@P2");
						tengely.F2 = xmlNode2.GetValueAsInt32("@F2");
						tengely.P3 = xmlNode2.GetValueAsDouble("@P3");
						tengely.F3 = xmlNode2.GetValueAsInt32("@F3");
					}
					tengely.ffa = xmlNode2.GetValueAsDouble("@FEKERO_FELOSZTAS");
					// Built before the tester settings, so that the sides exist whatever the
					// brake-line logic below decides.
					Fek fek = new Fek(BrakeSystem.Service, tengely);
					foreach (Side oldal in GetOldalak(kategoria, tengely.jelzes))
					{
						// The new side is not stored here; SetMunkapontok later finds the sides
						// through the brake's `oldalak` collection.
						new FekOldal(oldal, fek);
					}
					string text = "";
					// The tester type the axle reports picks the settings subsection name
					// (SZEMELY, TEHER or MOTOR) and a base T0 of 2.25 or 3.4. The base T0 is
					// rescaled once V is known.
					switch (tengely.hasznalandoFekpadTipus)
					{
					case PveBrakeTesterDriver.MechTypes.CarBrakeTester:
						text = "SZEMELY";
						tengely.T0 = 2.25;
						break;
					case PveBrakeTesterDriver.MechTypes.TruckBrakeTester:
						text = "TEHER";
						tengely.T0 = 3.4;
						break;
					case PveBrakeTesterDriver.MechTypes.BikeBrakeTester:
						text = "MOTOR";
						tengely.T0 = 2.25;
						break;
					}
					// The settings store decimals with a dot. A comma is turned into a dot
					// before parsing with the invariant culture, so the parse does not depend on
					// the current culture.
					tengely.maxCsuszasiIdo = Convert.ToDouble(konfig.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/CSUSZASI_IDO_MAX/@ERTEK").Value.Replace(",", "."), CultureInfo.InvariantCulture);
					// Any MAHA value other than "false", compared case-insensitively, replaces the
					// configured maximum slip time with 0.2 and marks the tester as durvaPad. This
					// step has to run after the general value is read, or the general value would
					// overwrite the override.
					if (konfig.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/" + text + "/MAHA/@ERTEK").Value.ToLower() != "false")
					{
						tengely.maxCsuszasiIdo = 0.2;
						tengely.durvaPad = true;
					}
					// Only the exact value "Nyitó" makes this false; any other text, including a
					// differently cased one, gives true.
					tengely.lenyomasMukodesZaro = konfig.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/" + text + "/LENYOMAS_MUKODES/@ERTEK").Value != "Nyitó";
					tengely.lenyomasFigyeles = konfig.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/" + text + "/LENYOMAS_FIGYELES/@ERTEK").Value.ToLower() != "false";
					// Commas are replaced by dots before parsing with the invariant culture, the
					// same as for the slip time.
					tengely.V = Convert.ToDouble(konfig.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/" + text + "/SEBESSEG/@ERTEK").Value.Replace(",", "."), CultureInfo.InvariantCulture);
					// Rescales the base by the configured V: with a base of 2.25 and V = 5, T0 =
					// 3.6 × 2.25 / 5 = 1.62. A V of 0 would make T0 infinite.
					tengely.T0 = 3.6 * tengely.T0 / tengely.V;
					// Only the exact value "Web-kamera" selects a non-IP camera; any other value,
					// including an empty one, sets `ipCam` to true.
					if (konfig.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/" + text + "/KAMERA_TIPUS/@ERTEK").Value == "Web-kamera")
					{
						tengely.ipCam = false;
					}
					else
					{
						tengely.ipCam = true;
					}
					Fek fek2 = null;
					// A parking brake, with the same sides as the service brake, is built only
					// when the axle element has @ROGZITOFEKES set.
					if (xmlNode2.GetValueAsBoolean("@ROGZITOFEKES"))
					{
						fek2 = new Fek(BrakeSystem.Parking, tengely);
						foreach (Side oldal2 in GetOldalak(kategoria, tengely.jelzes))
						{
							new FekOldal(oldal2, fek2);
						}
					}
					// For service brake codes "01902" and "01905" the brake line is None, and the
					// code decides the operating power: "01905" gives pedal power and marks the
					// vehicle hidropneumatikus, while "01902" gives air pressure.
					if (uzemiFekKod == "01902" || uzemiFekKod == "01905")
					{
						fek.fektipus = BrakeLine.None;
						if (uzemiFekKod == "01905")
						{
							hidropneumatikus = true;
							fek.mukodteroEro = OperatingPower.PedalPower;
						}
						else
						{
							fek.mukodteroEro = OperatingPower.AirPressure;
						}
						if (fek2 != null)
						{
							fek2.fektipus = BrakeLine.None;
							// The parking brake uses air pressure only with code "02703" and a
							// gauge port present; in every other case it uses muscle power.
							if (rogzitoFekKod == "02703" && !rugosonNincsMerocsonk)
							{
								fek2.mukodteroEro = OperatingPower.AirPressure;
							}
							else
							{
								fek2.mukodteroEro = OperatingPower.MusclePower;
							}
						}
					}
					else
					{
						// For all other service brake codes, booster code "02101" selects an Air
						// line and anything else a Hydraulic line. The power is pedal power and
						// the parking brake is muscle-powered with no line.
						if (fekSzervoKod == "02101")
						{
							fek.fektipus = BrakeLine.Air;
						}
						else
						{
							fek.fektipus = BrakeLine.Hydraulic;
						}
						fek.mukodteroEro = OperatingPower.PedalPower;
						if (fek2 != null)
						{
							fek2.fektipus = BrakeLine.None;
							fek2.mukodteroEro = OperatingPower.MusclePower;
						}
					}
					// With air pressure only Pemax is calculated and Pmax is set to 0.0. For other
					// power sources both values get the same result from MeresUtil.SzamitPemax.
					if (fek.mukodteroEro == OperatingPower.AirPressure)
					{
						fek.Pemax = MeresUtil.SzamitPemax(this, fek.mukodteroEro, fek.fektipus);
						fek.Pmax = 0.0;
					}
					else
					{
						fek.Pemax = (fek.Pmax = MeresUtil.SzamitPemax(this, fek.mukodteroEro, fek.fektipus));
					}
					// The parking brake follows the same rule: Pmax is 0.0 under air pressure and
					// equals Pemax otherwise.
					if (fek2 != null)
					{
						fek2.Pemax = MeresUtil.SzamitPemax(this, fek2.mukodteroEro, fek2.fektipus);
						if (fek2.mukodteroEro == OperatingPower.AirPressure)
						{
							fek2.Pmax = 0.0;
						}
						else
						{
							fek2.Pmax = fek2.Pemax;
						}
					}
				}
				tengely.lengescsillapito = new Lengescsillapito(tengely);
			}
			// The fallback works only when axle 'A' has a service brake; if no TENGELY element
			// matched 'A', Pterv stays 0.0.
			if (Pterv == 0.0 && tengelyek['A'].fekek.ContainsKey(BrakeSystem.Service))
			{
				Pterv = tengelyek['A'].fekek[BrakeSystem.Service].Pemax;
			}
			// Runs last because it needs the finished brakes and sides; it gives three service
			// work points and one parking work point.
			SetMunkapontok(3, 1);
		}

		/// <summary>
		/// Rebuilds the work points for every brake of every axle. An out-of-range count is reset
		/// to its default rather than to the nearest bound: 0 or 7 for service gives 3, and 0 or 9
		/// for parking gives 1.
		/// </summary>
		public void SetMunkapontok(int munkapontokSzama, int munkapontokSzamaRogzito)
		{
			if (munkapontokSzama < 1 || munkapontokSzama > 5)
			{
				munkapontokSzama = 3;
			}
			if (munkapontokSzamaRogzito < 1 || munkapontokSzamaRogzito > 5)
			{
				munkapontokSzamaRogzito = 1;
			}
			foreach (Tengely value in tengelyek.Values)
			{
				foreach (Fek value2 in value.fekek.Values)
				{
					value2.munkapontokSzama = munkapontokSzama;
					if (value2.fekrendszer == BrakeSystem.Parking)
					{
						// Parking brakes first get the service count and then have it replaced, so
						// they end up with the parking count.
						value2.munkapontokSzama = munkapontokSzamaRogzito;
					}
					foreach (FekOldal value3 in value2.oldalak.Values)
					{
						// Clearing first discards the points of any earlier call, and the loop
						// then creates new points numbered from 1 up to the brake's count for each
						// side.
						value3.munkapontok.Clear();
						for (int i = 0; i < value2.munkapontokSzama; i++)
						{
							new FekMunkapont(i + 1, value3);
						}
					}
				}
			}
		}
	}
}
