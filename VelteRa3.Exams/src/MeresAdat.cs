/*
 * Holds the measurement data for one inspection as a tree of objects. A Jarmu owns Tengely objects
 * keyed by their letter. Each Tengely owns Fek objects keyed by BrakeSystem and at most one
 * Lengescsillapito. Each Fek owns FekOldal objects keyed by Side, and each FekOldal owns an
 * ordered list of FekMunkapont. Every constructor links the new object to its owner and adds it to
 * the owner's collection, so objects must be built top-down. Several computed properties read
 * settings by walking back up the owner chain.
 */
using System.Collections.Generic;
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using VelteRa.Common;

namespace VelteRa3.Exams
{
    public class Fek
    {
        public Tengely owner;
        public BrakeSystem fekrendszer;
        public BrakeLine fektipus;
        public OperatingPower mukodteroEro;
        public double Pemax;
        public double Pmax;
        public int munkapontokSzama;
        public bool megmerve;
        public bool minositve;
        public Qualification minosites;
        /// <summary>
        /// True when the owning vehicle skips the operating force for brake measurement, or when
        /// this brake's operating power is None or MusclePower. It needs owner and owner.owner to
        /// be set, which the constructor guarantees.
        /// </summary>
        public bool fekMeresMukodtetoEroNelkul {
            get {
                if (owner.owner.fekMeresMukodtetoEroNelkul ||
                    mukodteroEro == OperatingPower.None ||
                    mukodteroEro == OperatingPower.MusclePower) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }
        public Dictionary<Side, FekOldal> oldalak = new Dictionary<Side, FekOldal>();

        public Fek(BrakeSystem fekrendszer, Tengely owner)
        {
            this.fekrendszer = fekrendszer;
            this.owner = owner;
            // Dictionary.Add throws ArgumentException if this axle already has a brake for the
            // same BrakeSystem, so each system can be created only once per axle.
            owner.fekek.Add(fekrendszer, this);
        }
    }

    public class FekOldal
    {
        public Fek owner;
        public Side oldal;
        public int CN;
        public int C80;
        public double FS;
        public double FSmax;
        public double PC;
        public double P0;
        public double P50;
        public double P100;
        public double Famax;
        public double Told;
        public double Fold;

        public List<FekMunkapont> munkapontok = new List<FekMunkapont>();
        public List<BrakeData> brakeDataAllando = new List<BrakeData>();

        public bool PmaxMegmerve;
        public bool surlodasMegmerve;
        public bool valtozoMegmerve;
        public bool allandoMegmerve;
        public bool fekOldva;

        public bool kiertekelve;
        public bool minositve;
        public Qualification minosites;

        public int nyomasTavadoID;

        public FekOldal(Side oldal, Fek owner)
        {
            this.oldal = oldal;
            this.owner = owner;
            // Each Side can be registered only once per brake; a second FekOldal for the same side
            // throws ArgumentException.
            owner.oldalak.Add(oldal, this);
        }
    }

    public class FekMunkapont
    {
        public FekOldal owner;

        public int sorszam;
        //munkapontok mért adatai
        public double PN;
        public double FN;
        public double Fpn;
        public double Fmin;
        public double Fatl;
        public double Fmax;
        public double O;
        public double F;
        public double Fsz;
        //korrigálás nélküli mérések
        public int mk;
        public int mv;
        //korrigált mérések
        public int mkT;
        public int mvT;
        //értékelés
        public int E;
        public Qualification ingadozasMinosites;
        public Qualification elteresMinosites;
        public Qualification fekeroMinosites;
        /// <summary>
        /// Defaults to true, so a new operating point is included in the braking-force
        /// qualification unless something clears this flag.
        /// </summary>
        public bool fekeroMinositendo = true;
        public bool minositve;
        public Qualification minosites;
        //hibakódok
        public string hibakodElteres = "";
        public string hibakodIngadozas = "";
        public string hibakodHatasossag = "";

        public int mkTvalos{
            get{
                // The weight is k/(1+k), where k is the kivarasMunkaponton setting on the Jarmu
                // four owners up. When k is 0 the result is mkT. As a floating value, k = 1 gives
                // a weight of 0.5, so mkT = 100 and mvT = 200 give 150.
                double korrekcio = owner.owner.owner.owner.kivarasMunkaponton / (1 + owner.owner.owner.owner.kivarasMunkaponton);
                // The cast to int truncates toward zero, so an interpolated 150.9 becomes 150.
                return (int)((double)mkT + ((double)mvT - (double)mkT) * korrekcio);
            }
        }

        public FekMunkapont(int sorszam, FekOldal owner)
        {
            this.sorszam = sorszam;
            this.owner = owner;
            owner.munkapontok.Add(this);
        }
    }

    public class Lengescsillapito
    {
        public Tengely owner;

        //mért érték
        public int motorStopBal;
        public int motorStopJobb;
        public int FTminBal;
        public int FTminJobb;
        public int FTmaxBal;
        public int FTmaxJobb;
        public int FT0bal;
        public int FT0jobb;
        public int csillapitasBal;
        public int csillapitasJobb;
        public int elteres;
        //mérés státusz
        public bool osszsulyMegmerve;
        public bool balMegmerve;
        public bool jobbMegmerve;
        //értékelés
        public bool balMegfelelt;
        public bool jobbMegfelelt;
        public bool elteresMegfelelt;
        public bool megmerve;
        public bool minositve;
        public Qualification minosites;

        public Lengescsillapito(Tengely owner)
        {
            this.owner = owner;
            // Assigning replaces any damper record the axle already had, so only the last one
            // created for an axle is kept.
            owner.lengescsillapito = this;
        }
    }

    public class Tengely
    {
        public Jarmu owner;
        public Lengescsillapito lengescsillapito;

        public bool rogzitofekes {
            get {
                bool rog = false;
                // The loop keeps going after a match, but the result is the same: true as soon as
                // any brake on the axle is a Parking brake, otherwise false.
                foreach (var item in fekek) {
                    if (item.Value.fekrendszer == BrakeSystem.Parking) {
                        rog = true;
                    }
                }
                return rog;
            }
        }
        public PveBrakeTesterDriver.MechTypes hasznalandoFekpadTipus {
            get {
                BrakeSystem fek = BrakeSystem.Service;
                // The service brake is preferred and the parking brake is the fallback. If the
                // axle has neither, the indexer below throws KeyNotFoundException.
                if (!fekek.ContainsKey(fek)) {
                    fek = BrakeSystem.Parking;
                }
                // A brake measured with a single Side.Bike side selects the bike tester type,
                // whatever the vehicle kind.
                if (fekek[fek].oldalak.ContainsKey(Side.Bike)) {
                    return PveBrakeTesterDriver.MechTypes.BikeBrakeTester;
                }
                else {
                    // Motorcycles, trikes, quads and the listed trailer kind use the car tester.
                    // Every other vehicle without a Bike side uses the truck tester.
                    if (owner.motorkerekpar || owner.trike || owner.quad || owner.szemelyKisteherUtanfuto) {
                        return PveBrakeTesterDriver.MechTypes.CarBrakeTester;
                    }
                    else {
                        return PveBrakeTesterDriver.MechTypes.TruckBrakeTester;
                    }
                }
            }
        }
        public int tengelyCsoport;
        public bool hajtott;
        public bool kormanyzott;
        public bool tarcsafekes;
        public char jelzes = 'X';

        public double P1;
        public double F1;
        public double P2;
        public double F2;
        public double P3;
        public double F3;
        public double ffa;
        public double V;
        public double T0;
        public bool ipCam;
        public double kerekOsszetartas;
        public bool kerekOsszetartasMegmerve;

        public Dictionary<BrakeSystem, Fek> fekek = new Dictionary<BrakeSystem, Fek>();

        public bool lenyomasFigyeles = true;
        public bool lenyomasMukodesZaro = true;
        public double maxCsuszasiIdo = 3;
        public bool durvaPad;

        public Tengely(char jelzes, Jarmu owner)
        {
            this.jelzes = jelzes;
            this.owner = owner;
            // The letter is the key in the vehicle's axle dictionary, so a second axle with the
            // same letter throws ArgumentException.
            owner.tengelyek.Add(jelzes, this);
        }
    }
}
