/*
 * Holds parameter rows for vehicle categories: a fixed table built once in the static constructor
 * and keyed by Category, plus instances read from or written to XML attributes. Callers get a row
 * through Get, which returns the shared instance stored in the table. They can also build a new
 * instance with FromXml and write one out with ToXml. Every property setter goes through the base
 * class's SetAndNotify with its own property name. Ffa derives a per-axle array from the five FFA
 * fields, cut to Tengelyszam entries. Category and AxleGroups are set only for table rows;
 * XML-built instances leave both at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Xml;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
	/// <summary>
	/// Table rows returned by Get are shared, and every notifying property has a public setter, so
	/// a change made through one caller's reference is seen by every later Get for that category.
	/// </summary>
	public class CategoryData : DataModel
	{
		/// <summary>
		/// Backing fields for the properties below; assigning them directly instead of through the
		/// property skips SetAndNotify.
		/// </summary>
		private string _Csoport;

		/// <summary>
		/// Also the length of the array Ffa returns, so Ffa only works when it stays between 0 and
		/// 5.
		/// </summary>
		private int _Tengelyszam;

		private string _Megnevezes;

		private string _Leiras;

		private double _LSZE;

		private double _LSZE_ROGZ;

		private double _AE;

		private double _AE_ROGZ;

		private double _KTT;

		private double _KTD;

		/// <summary>
		/// _FFA1 to _FFA5 are read by Ffa in this order, so FFA1 becomes index 0 of its result.
		/// </summary>
		private double _FFA1;

		private double _FFA2;

		private double _FFA3;

		private double _FFA4;

		private double _FFA5;

		/// <summary>
		/// Filled once by the static constructor and afterwards only read, through Get.
		/// </summary>
		private static readonly Dictionary<Category, CategoryData> rows;

		public string Csoport
		{
			get
			{
				return _Csoport;
			}
			set
			{
				// Both the incoming value and the backing field are passed by reference, together
				// with the property's name; every property below repeats this pattern.
				SetAndNotify(ref value, ref _Csoport, "Csoport");
			}
		}

		public int Tengelyszam
		{
			get
			{
				return _Tengelyszam;
			}
			set
			{
				SetAndNotify(ref value, ref _Tengelyszam, "Tengelyszam");
			}
		}

		public string Megnevezes
		{
			get
			{
				return _Megnevezes;
			}
			set
			{
				SetAndNotify(ref value, ref _Megnevezes, "Megnevezes");
			}
		}

		public string Leiras
		{
			get
			{
				return _Leiras;
			}
			set
			{
				SetAndNotify(ref value, ref _Leiras, "Leiras");
			}
		}

		public double LSZE
		{
			get
			{
				return _LSZE;
			}
			set
			{
				SetAndNotify(ref value, ref _LSZE, "LSZE");
			}
		}

		public double LSZE_ROGZ
		{
			get
			{
				return _LSZE_ROGZ;
			}
			set
			{
				SetAndNotify(ref value, ref _LSZE_ROGZ, "LSZE_ROGZ");
			}
		}

		public double AE
		{
			get
			{
				return _AE;
			}
			set
			{
				SetAndNotify(ref value, ref _AE, "AE");
			}
		}

		public double AE_ROGZ
		{
			get
			{
				return _AE_ROGZ;
			}
			set
			{
				SetAndNotify(ref value, ref _AE_ROGZ, "AE_ROGZ");
			}
		}

		public double KTT
		{
			get
			{
				return _KTT;
			}
			set
			{
				SetAndNotify(ref value, ref _KTT, "KTT");
			}
		}

		public double KTD
		{
			get
			{
				return _KTD;
			}
			set
			{
				SetAndNotify(ref value, ref _KTD, "KTD");
			}
		}

		public double FFA1
		{
			get
			{
				return _FFA1;
			}
			set
			{
				SetAndNotify(ref value, ref _FFA1, "FFA1");
			}
		}

		public double FFA2
		{
			get
			{
				return _FFA2;
			}
			set
			{
				SetAndNotify(ref value, ref _FFA2, "FFA2");
			}
		}

		public double FFA3
		{
			get
			{
				return _FFA3;
			}
			set
			{
				SetAndNotify(ref value, ref _FFA3, "FFA3");
			}
		}

		public double FFA4
		{
			get
			{
				return _FFA4;
			}
			set
			{
				SetAndNotify(ref value, ref _FFA4, "FFA4");
			}
		}

		public double FFA5
		{
			get
			{
				return _FFA5;
			}
			set
			{
				SetAndNotify(ref value, ref _FFA5, "FFA5");
			}
		}

		/// <summary>
		/// Set only by Add, so it stays at the enum's default value for instances made by FromXml
		/// or the public constructor.
		/// </summary>
		public Category Category { get; private set; }

		/// <summary>
		/// Holds the params tail of Add and is null for instances not built from the table. In
		/// every table row its length equals the Tengelyszam argument, and its values start at 1
		/// and never decrease, e.g. N3/43 gives {1, 2, 2, 2}.
		/// </summary>
		public int[] AxleGroups { get; private set; }

		/// <summary>
		/// Builds a new array on each read, keeping the first Tengelyszam of the five FFA fields.
		/// For N3/34 (Tengelyszam 3, FFA 40, 30, 30, 0, 0) the result is {40, 30, 30}. Tengelyszam
		/// 0 gives an empty array. Above 5, Array.Copy throws ArgumentException, and a negative
		/// value throws OverflowException when the array is allocated.
		/// </summary>
		public double[] Ffa
		{
			get
			{
				double[] src = new double[5] { FFA1, FFA2, FFA3, FFA4, FFA5 };
				double[] array = new double[Tengelyszam];
				// Copies from the start, so any values past position Tengelyszam are dropped even
				// when they are non-zero.
				Array.Copy(src, array, Tengelyszam);
				return array;
			}
		}

		/// <summary>
		/// Used by the object initializers in Add and FromXml; it leaves every field at its
		/// default, including a null AxleGroups and a Tengelyszam of 0.
		/// </summary>
		public CategoryData()
		{
		}

		/// <summary>
		/// Returns the shared table instance for the category, or null when the category has no
		/// row, so callers must check for null instead of expecting an exception.
		/// </summary>
		public static CategoryData Get(Category category)
		{
			CategoryData value;
			if (!rows.TryGetValue(category, out value))
			{
				return null;
			}
			return value;
		}

		/// <summary>
		/// Builds one table row and registers it. Dictionary.Add throws ArgumentException on a
		/// repeated category. Because this runs inside the static constructor, a duplicate would
		/// make the type fail to initialise, with a TypeInitializationException on first use.
		/// </summary>
		private static void Add(Category category, string csoport, int tengelyszam, string megnevezes, string leiras, double lsze, double lszeRogz, double ae, double aeRogz, double ktt, double ktd, double ffa1, double ffa2, double ffa3, double ffa4, double ffa5, params int[] axleGroups)
		{
			rows.Add(category, new CategoryData
			{
				Category = category,
				Csoport = csoport,
				Tengelyszam = tengelyszam,
				Megnevezes = megnevezes,
				Leiras = leiras,
				LSZE = lsze,
				LSZE_ROGZ = lszeRogz,
				AE = ae,
				AE_ROGZ = aeRogz,
				KTT = ktt,
				KTD = ktd,
				FFA1 = ffa1,
				FFA2 = ffa2,
				FFA3 = ffa3,
				FFA4 = ffa4,
				FFA5 = ffa5,
				AxleGroups = axleGroups
			});
		}

		/// <summary>
		/// Builds a new, unshared instance from attributes on a SOR child of the given element,
		/// using the Toolbox reading helpers once per attribute. Category and AxleGroups are not
		/// read, so AxleGroups stays null. The attribute names match those ToXml writes, but ToXml
		/// writes them onto the element it is given rather than onto a SOR child. A caller that
		/// round-trips therefore passes the SOR element to ToXml and its parent here.
		/// </summary>
		public static CategoryData FromXml(XmlElement kattog)
		{
			return new CategoryData
			{
				Csoport = kattog.GetValueAsString("SOR/@CSOPORT"),
				Tengelyszam = kattog.GetValueAsInt32("SOR/@TENGELYSZAM"),
				Megnevezes = kattog.GetValueAsString("SOR/@MEGNEVEZES"),
				Leiras = kattog.GetValueAsString("SOR/@LEIRAS"),
				LSZE = kattog.GetValueAsDouble("SOR/@LSZE"),
				LSZE_ROGZ = kattog.GetValueAsDouble("SOR/@LSZE_ROGZ"),
				AE = kattog.GetValueAsDouble("SOR/@AE"),
				AE_ROGZ = kattog.GetValueAsDouble("SOR/@AE_ROGZ"),
				KTT = kattog.GetValueAsDouble("SOR/@KTT"),
				KTD = kattog.GetValueAsDouble("SOR/@KTD"),
				FFA1 = kattog.GetValueAsDouble("SOR/@FFA1"),
				FFA2 = kattog.GetValueAsDouble("SOR/@FFA2"),
				FFA3 = kattog.GetValueAsDouble("SOR/@FFA3"),
				FFA4 = kattog.GetValueAsDouble("SOR/@FFA4"),
				FFA5 = kattog.GetValueAsDouble("SOR/@FFA5")
			};
		}

		/// <summary>
		/// Writes the fields as attributes directly on element; Category and AxleGroups are not
		/// written. Numbers are formatted with the current culture and then any comma is replaced
		/// by a point. Under a culture with a comma decimal separator, KTT 0.95 is formatted as
		/// "0,95" and written as "0.95", which keeps the output independent of that setting.
		/// </summary>
		public void ToXml(XmlElement element)
		{
			element.SetAttribute("CSOPORT", Csoport);
			element.SetAttribute("TENGELYSZAM", Tengelyszam.ToString().Replace(",", "."));
			element.SetAttribute("MEGNEVEZES", Megnevezes);
			element.SetAttribute("LEIRAS", Leiras);
			element.AddAttribute("LSZE", LSZE.ToString().Replace(",", "."), true);
			element.AddAttribute("LSZE_ROGZ", LSZE_ROGZ.ToString().Replace(",", "."), true);
			element.AddAttribute("AE", AE.ToString().Replace(",", "."), true);
			element.AddAttribute("AE_ROGZ", AE_ROGZ.ToString().Replace(",", "."), true);
			element.AddAttribute("KTT", KTT.ToString().Replace(",", "."), true);
			element.AddAttribute("KTD", KTD.ToString().Replace(",", "."), true);
			element.AddAttribute("FFA1", FFA1.ToString().Replace(",", "."), true);
			element.AddAttribute("FFA2", FFA2.ToString().Replace(",", "."), true);
			element.AddAttribute("FFA3", FFA3.ToString().Replace(",", "."), true);
			element.AddAttribute("FFA4", FFA4.ToString().Replace(",", "."), true);
			element.AddAttribute("FFA5", FFA5.ToString().Replace(",", "."), true);
		}

		/// <summary>
		/// The runtime runs this once, before Get or any other member of the type is first used, so
		/// the table is complete before any lookup.
		/// </summary>
		static CategoryData()
		{
			// Rules that hold for every row below: the FFA1 to FFA5 arguments sum to 100, and
			// exactly Tengelyszam of them are non-zero, all placed first. Ffa therefore returns
			// exactly the non-zero values, e.g. {50, 25, 25} for M1/42. LSZE_ROGZ is 16 in every
			// row. Megnevezes is the enum member's name with a slash where the member has an
			// underscore.
			rows = new Dictionary<Category, CategoryData>();
			// The M1 rows share every value except axle count, FFA and axle groups, and their LSZE
			// of 58 is the highest in the table. KTT and KTD are 0.95 and 0.9 here, as in the N1
			// and O1 rows; all other rows use 0.92 and 0.87.
			Add(Category.M1, "M1", 2, "M1", "személygépkocsi", 58.0, 16.0, 5.8, 2.0, 0.95, 0.9, 63.0, 37.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.M1_G, "M1", 2, "M1/G", "személygépkocsi, terepjáró", 58.0, 16.0, 5.8, 2.0, 0.95, 0.9, 63.0, 37.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.M1_K, "M1", 2, "M1/K", "személygépkocsi, külső erővel működtetett fékberendezéssel", 58.0, 16.0, 5.8, 2.0, 0.95, 0.9, 63.0, 37.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.M1_4, "M1", 2, "M1/4", "személygépkocsi, négy kormányzott kerékkel", 58.0, 16.0, 5.8, 2.0, 0.95, 0.9, 63.0, 37.0, 0.0, 0.0, 0.0, 1, 2);
			// This is the first three-axle row: Tengelyszam 3 with three non-zero FFA values and
			// axle groups 1, 2, 2.
			Add(Category.M1_42, "M1", 3, "M1/42", "személygépkocsi, háromtengelyes", 58.0, 16.0, 5.8, 2.0, 0.95, 0.9, 50.0, 25.0, 25.0, 0.0, 0.0, 1, 2, 2);
			// The M and N rows use AE_ROGZ 2.0; every row from O1 on uses 1.8.
			Add(Category.M2, "M2", 2, "M2", "autóbusz, 5t alatt, kéttengelyes", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 60.0, 40.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.M2_G, "M2", 2, "M2/G", "autóbusz, 5t alatt, kéttengelyes, terepjáró", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 60.0, 40.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.M3, "M3", 2, "M3", "autóbusz, 5t felett, kéttengelyes", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 49.0, 51.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.M3_G, "M3", 2, "M3/G", "autóbusz, 5t felett, kéttengelyes, terepjáró", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 49.0, 51.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.M3_32, "M3", 3, "M3/32", "autóbusz, 5t felett, háromtengelyes, hátsó segédfutóművel", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 42.0, 36.0, 22.0, 0.0, 0.0, 1, 2, 2);
			Add(Category.M3_42, "M3", 3, "M3/42", "autóbusz, 5t felett, háromtengelyes, hátsó ikerfutóművel", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 40.0, 30.0, 30.0, 0.0, 0.0, 1, 2, 2);
			// The CS and T rows are the three-axle M3 rows whose axle groups run 1, 2, 3; M3/32
			// and M3/42 run 1, 2, 2.
			Add(Category.M3_CS, "M3", 3, "M3/CS", "autóbusz, 5t felett, háromtengelyes, hagyományos csuklós", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 34.0, 38.0, 28.0, 0.0, 0.0, 1, 2, 3);
			Add(Category.M3_T, "M3", 3, "M3/T", "autóbusz, 5t felett, háromtengelyes, tolócsuklós", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 34.0, 33.0, 33.0, 0.0, 0.0, 1, 2, 3);
			Add(Category.N1, "N1", 2, "N1", "tehergépkocsi, 3,5t alatt, kéttengelyes", 50.0, 16.0, 5.0, 2.0, 0.95, 0.9, 60.0, 40.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.N1_G, "N1", 2, "N1/G", "tehergépkocsi, 3,5t alatt, kéttengelyes, terepjáró", 50.0, 16.0, 5.0, 2.0, 0.95, 0.9, 60.0, 40.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.N1_K, "N1", 2, "N1/K", "tehergépkocsi, 3,5t alatt, kéttengelyes, külső erővel működtetett fékberendezéssel", 50.0, 16.0, 5.0, 2.0, 0.95, 0.9, 60.0, 40.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.N1_42, "N1", 3, "N1/42", "tehergépkocsi, 3,5t alatt, háromtengelyes", 50.0, 16.0, 5.0, 2.0, 0.95, 0.9, 50.0, 25.0, 25.0, 0.0, 0.0, 1, 2, 2);
			Add(Category.N2, "N2", 2, "N2", "tehergépkocsi, 3,5t és 12t között, kéttengelyes", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 44.0, 56.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.N2_G, "N2", 2, "N2/G", "tehergépkocsi, 3,5t és 12t között, kéttengelyes, terepjáró", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 44.0, 56.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.N2_34, "N2", 3, "N2/34", "tehergépkocsi, 3,5t és 12t között, háromtengelyes, hátsó ikerfutóművel", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 46.0, 27.0, 27.0, 0.0, 0.0, 1, 2, 2);
			Add(Category.N3, "N3", 2, "N3", "tehergépkocsi, 12t felett, kéttengelyes", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 44.0, 56.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.N3_G, "N3", 2, "N3/G", "tehergépkocsi, 12t felett, kéttengelyes, terepjáró", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 44.0, 56.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.N3_2A, "N3", 3, "N3/2A", "tehergépkocsi, 12t felett, háromtengelyes, két kormányzott első tengellyel", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 26.0, 26.0, 48.0, 0.0, 0.0, 1, 2, 3);
			Add(Category.N3_32, "N3", 3, "N3/32", "tehergépkocsi, 12t felett, háromtengelyes, hátsó segédfutóművel", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 38.0, 39.0, 23.0, 0.0, 0.0, 1, 2, 2);
			Add(Category.N3_34, "N3", 3, "N3/34", "tehergépkocsi, 12t felett, háromtengelyes, hátsó ikerfutóművel", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 40.0, 30.0, 30.0, 0.0, 0.0, 1, 2, 2);
			// Only the four- and five-axle rows use FFA4, and N3/5 is the only row that fills all
			// five FFA values. This matches the upper limit of 5 that Ffa can handle.
			Add(Category.N3_4, "N3", 4, "N3/4", "tehergépkocsi, 12t felett, négytengelyes, két kormányzott első tengellyel", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 20.0, 20.0, 30.0, 30.0, 0.0, 1, 2, 3, 4);
			Add(Category.N3_43, "N3", 4, "N3/43", "tehergépkocsi, 12t felett, négytengelyes, hátsó iker- és segédfutóművel", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 34.0, 24.0, 24.0, 18.0, 0.0, 1, 2, 2, 2);
			Add(Category.N3_5, "N3", 5, "N3/5", "tehergépkocsi, 12t felett, öttengelyes", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 22.0, 22.0, 20.0, 18.0, 18.0, 1, 2, 3, 4, 5);
			Add(Category.N3_N, "N3", 2, "N3/N", "nyergesvontató, kéttengelyes", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 45.0, 55.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.N3_N32, "N3", 3, "N3/N32", "nyergesvontató, háromtengelyes, hátsó segédfutóművel", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 42.0, 36.0, 22.0, 0.0, 0.0, 1, 2, 2);
			Add(Category.N3_N34, "N3", 3, "N3/N34", "nyergesvontató, háromtengelyes, hátsó ikerfutóművel", 50.0, 16.0, 5.0, 2.0, 0.92, 0.87, 40.0, 30.0, 30.0, 0.0, 0.0, 1, 2, 2);
			// Every O row uses AE 4.9. Single-axle rows put the whole 100 in FFA1 and pass a
			// single axle group of 1.
			Add(Category.O1, "O1", 1, "O1", "pótkocsi, 0,75t alatt, egytengelyes", 50.0, 16.0, 4.9, 1.8, 0.95, 0.9, 100.0, 0.0, 0.0, 0.0, 0.0, 1);
			// K trailer rows with more than one axle repeat axle group 1, e.g. O1/K gives {1, 1}
			// and O4/K3 gives {1, 1, 1}, and they split FFA as evenly as whole numbers allow.
			Add(Category.O1_K, "O1", 2, "O1/K", "pótkocsi, 0,75t alatt, kéttengelyes, középső ikerfutóművel", 50.0, 16.0, 4.9, 1.8, 0.95, 0.9, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 1);
			Add(Category.O2, "O2", 1, "O2", "pótkocsi, 0,75t és 3,5t között, egytengelyes", 50.0, 16.0, 4.9, 1.8, 0.92, 0.87, 100.0, 0.0, 0.0, 0.0, 0.0, 1);
			Add(Category.O2_K, "O2", 2, "O2/K", "pótkocsi, 0,75t és 3,5t között, kéttengelyes, középső ikerfutóművel", 50.0, 16.0, 4.9, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 1);
			Add(Category.O2_2, "O2", 2, "O2/2", "pótkocsi, 0,75t és 3,5t között, kéttengelyes, forgózsámollyal", 50.0, 16.0, 4.9, 1.8, 0.92, 0.87, 60.0, 40.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.O3, "O3", 2, "O3", "pótkocsi, 3,5t és 10t között, kéttengelyes, forgózsámollyal", 50.0, 16.0, 4.9, 1.8, 0.92, 0.87, 62.0, 38.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.O3_K, "O3", 1, "O3/K", "pótkocsi, 3,5t és 10t között, egytengelyes", 50.0, 16.0, 4.9, 1.8, 0.92, 0.87, 100.0, 0.0, 0.0, 0.0, 0.0, 1);
			Add(Category.O3_K2, "O3", 2, "O3/K2", "pótkocsi, 3,5t és 10t között, kéttengelyes, középső ikerfutóművel", 50.0, 16.0, 4.9, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 1);
			Add(Category.O4, "O4", 2, "O4", "pótkocsi, 10t felett, kéttengelyes, forgózsámollyal", 50.0, 16.0, 4.9, 1.8, 0.92, 0.87, 65.0, 35.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.O4_3, "O4", 3, "O4/3", "pótkocsi, 10t felett, háromtengelyes, forgózsámollyal", 50.0, 16.0, 4.9, 1.8, 0.92, 0.87, 44.0, 28.0, 28.0, 0.0, 0.0, 1, 2, 3);
			Add(Category.O4_K, "O4", 2, "O4/K", "pótkocsi, 10t felett, kéttengelyes, középső ikerfutóművel", 50.0, 16.0, 4.9, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 1);
			Add(Category.O4_K3, "O4", 3, "O4/K3", "pótkocsi, 10t felett, háromtengelyes, középső hármasfutóművel", 50.0, 16.0, 4.9, 1.8, 0.92, 0.87, 34.0, 33.0, 33.0, 0.0, 0.0, 1, 1, 1);
			// The four semitrailer rows lower LSZE to 45. They come after O4/K3 even though this
			// one's Csoport is O3, because the order of Add calls does not affect Get.
			Add(Category.O3_F, "O3", 1, "O3/F", "félpótkocsi, 10t alatt, egytengelyes", 45.0, 16.0, 4.9, 1.8, 0.92, 0.87, 100.0, 0.0, 0.0, 0.0, 0.0, 1);
			Add(Category.O4_F, "O4", 1, "O4/F", "félpótkocsi, 10t felett, egytengelyes", 45.0, 16.0, 4.9, 1.8, 0.92, 0.87, 100.0, 0.0, 0.0, 0.0, 0.0, 1);
			Add(Category.O4_F2, "O4", 2, "O4/F2", "félpótkocsi, 10t felett, kéttengelyes", 45.0, 16.0, 4.9, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.O4_F3, "O4", 3, "O4/F3", "félpótkocsi, 10t felett, háromtengelyes", 45.0, 16.0, 4.9, 1.8, 0.92, 0.87, 34.0, 33.0, 33.0, 0.0, 0.0, 1, 2, 3);
			// Among the L rows AE is 5.8 except 4.6 for L4e and 5.0 for L5e. The FFA split stays
			// 50/50 with axle groups 1, 2.
			Add(Category.L1e, "L1e", 2, "L1e", "motorkerékpár, kétkerekű, max. 50 ccm belsőégésű, vagy max. 4kW-os elektromotorral", 50.0, 16.0, 5.8, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.L2e, "L2e", 2, "L2e", "motorkerékpár, háromkerekű, max. 50 ccm Otto, vagy max. 4kW-os egyéb motorral", 50.0, 16.0, 5.8, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.L3e, "L3e", 2, "L3e", "motorkerékpár 50 ccm és 45 km/ó felett", 50.0, 16.0, 5.8, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.L4e, "L4e", 2, "L4e", "motorkerékpár, oldalkocsis, 50 ccm és 45 km/ó felett", 50.0, 16.0, 4.6, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.L5e, "L5e", 2, "L5e", "motorkerékpár, háromkerekű (tricikli), 50 ccm és 45 km/ó felett", 50.0, 16.0, 5.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.L6e, "L6e", 2, "L6e", "motorkerékpár, négykerekű, max 350 kg, max 50 ccm Otto, vagy max 4 kW egyéb motorral.", 50.0, 16.0, 5.8, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.L7e, "L7e", 2, "L7e", "motorkerékpár L6e-be nem tartozó, max 400 (550) kg, max 15 kW", 50.0, 16.0, 5.8, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			// From LJ to the end, every row shares the same numbers (AE 3.0, a 50/50 two-axle
			// split and axle groups 1, 2) and differs only in its Csoport, Megnevezes and Leiras
			// strings.
			Add(Category.LJ, "LJ", 2, "LJ", "lassú jármű", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.T1, "T1", 2, "T1", "traktor, kerekes, max. 40 km/ó, min. 601 kg, hasmagasság 601-1000 mm", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.T2, "T2", 2, "T2", "traktor, kerekes, max 40 km/ó, min. 601 kg, hasmagasság max. 600 mm", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.T3, "T3", 2, "T3", "traktor, kerekes, max. 40 km/ó, max. 600 kg", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.T4, "T4", 2, "T4", "traktor, kerekes, különleges felhasználásra, max. 40 km/ó", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.T5, "T5", 2, "T5", "traktor, kerekes, vmax. 40 km/ó felett", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.C1, "C1", 2, "C1", "traktor, lánctalpas, max. 40 km/ó, min. 601 kg, hasmagasság 601-1000 mm", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.C2, "C2", 2, "C2", "traktor, lánctalpas, max. 40 km/ó, min. 601 kg, hasmagasság max. 600 mm", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.C3, "C3", 2, "C3", "traktor, lánctalpas, max. 40 km/ó, max. 600 kg", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.C4, "C4", 2, "C4", "traktor, lánctalpas, különleges felhasználásra, max. 40 km/ó", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.C5, "C5", 2, "C5", "traktor, lánctalpas, vmax 40 km/ó felett", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Ra1, "Ra1", 2, "Ra1", "traktor pótkocsi, össz tengelyterhelés max. 1500 kg, vmax. 40 km/ó", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Ra2, "Ra2", 2, "Ra2", "traktor pótkocsi, össz tengelyterhelés 1500-3500 kg között, vmax 40 km/ó", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Ra3, "Ra3", 2, "Ra3", "traktor pótkocsi, össz tengelyterhelés 3500-21000 kg közöttt, vmax 40 km/ó", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Ra4, "Ra4", 2, "Ra4", "traktor pótkocsi, össz tengelyterhelés 21000 kg felett, vmax 40 km/ó", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Rb1, "Rb1", 2, "Rb1", "traktor pótkocsi, össz tegelyterhelés max. 1500 kg, vmax 40 km/ó felett", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Rb2, "Rb2", 2, "Rb2", "traktor pótkocsi, össz tengelyterhelés 1500-3500 kg között, vmax 40 km/ó felett", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Rb3, "Rb3", 2, "Rb3", "traktor pótkocsi, össz tengelyterhelés 3500-21000 kg között, vmax 40 km/ó felett", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Rb4, "Rb4", 2, "Rb4", "traktor pótkocsi, össz tengelyterhelés 21000 kg felett, vmax. 40 km/ó felett", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Sa1, "Sa1", 2, "Sa1", "traktor vontatmányú gép, össz tengelyterhelés max 3500 kg, vmax 40 km/ó", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Sa2, "Sa2", 2, "Sa2", "traktor vontatmányú gép, össz tengelyterhelés 3500 kg felett, vmax 40 km/ó", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Sb1, "Sb1", 2, "Sb1", "traktor vontatmányú gép, össz tengelyterhelés max 3500 kg, vmax 40 km/ó felett", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
			Add(Category.Sb2, "Sb2", 2, "Sb2", "traktor vontatmányú gép, össz tengelyterhelés 3500 kg felett, vmax 40 km/ó felet", 50.0, 16.0, 3.0, 1.8, 0.92, 0.87, 50.0, 50.0, 0.0, 0.0, 0.0, 1, 2);
		}
	}
}
