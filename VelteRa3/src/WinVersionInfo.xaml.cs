/*
 * Shows the program's release notes in a WPF window and lists only the releases that matter at the
 * moment it opens. The constructor fills a newest-first list of Release records and reads the
 * running build number from the product version. It then either lists every release after the last
 * accepted build and waits for acceptance, or, when the notes were already accepted, lists the
 * running release and any later entries with the accept controls hidden. Each listed release
 * becomes a title line from MakeTitleChild followed by one bulleted row per feature from
 * MakeFeatureChild, all appended in list order to stpFeatures. The title wording gets its
 * Hungarian suffixes from DateSuffixHu and NumSuffixHu. Accepting writes the running build to the
 * ini file and closes the dialog with true; cancelling closes it with false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinVersionInfo.xaml
    /// </summary>
    public partial class WinVersionInfo : Window
    {
        /// <summary>
        /// Complete release history, filled once in the constructor and read only there, by the
        /// filtering loop. Entry order is display order, because the loop walks the list from front
        /// to back and appends to the panel as it goes. Nothing here sorts or removes duplicates,
        /// so a repeated Version or a repeated feature string appears twice on screen.
        /// </summary>
        List<Release> Releases;
        /// <summary>
        /// lastAccepted is the build number the user last confirmed. It sets the lower bound of the
        /// list only when alreadyAccepted is false. In that case every release whose Version is
        /// strictly greater than lastAccepted is shown. When alreadyAccepted is true, lastAccepted
        /// is ignored: the window lists releases from the running build upward and drops its accept
        /// controls, so it works as a read-only view.
        /// </summary>
        public WinVersionInfo(int lastAccepted, bool alreadyAccepted = false)
        {
            // Entries run newest first. The filter compares Version with >= and never assumes
            // consecutive numbers, so gaps between neighbouring entries change nothing. Each
            // ReleaseDate must end in a day number followed by a period, because DateSuffixHu
            // parses that last word as an integer while building the title. A date string whose
            // last word is not numeric makes int.Parse throw as soon as that release passes the
            // filter. Features may be long; MakeFeatureChild wraps them, so no manual line breaks
            // are needed.
            Releases = new List<Release> {
                new Release { Version = 151, ReleaseDate = "2026. június 1." , Features = new List<String> {
                    "Ujjlenyomat-készítés módosítva MAC-address kezeléssel.",
                    "DisableLuaAndSac hiba javítva.",
                    "Sikeres OBFCM kiolvasás Nagy szerint javítva.",
                    "OBFCM kiolvasás engedély az adatlapra.",
                    "OBFCM kiolvasás bizi javítás.",
                    "Éles rendszer átállítása az új KÖKIR végpontra.",
                    "Új Rockey hardverkulcsok kezelése.",
                    "Adatlapon motorszám binding hiba javítása.",
                    "Soros port olvasás heap méret hiba javítása.",
                    "Kampány lista hiba javítása.",
                    "Texa OBFCM illesztés elkészítése.",
                    "Kamera bekapcsolás üzenettorlódás hiba javítása.",
                    "Fotókészítés tömörítéssel kapcsolatos hibájának javítása."
                } },
                new Release { Version = 150, ReleaseDate = "2026. január 14." , Features = new List<String> {
                    "OBFCM adat beküldése a KÖKIR rendszerbe.",
                    "Több oldalas mérési jegyzőkönyv is nyomtatható.",
                    "Új üzemanyagok és kettős üzemanyag-kombinációk kezelése.",
                    "Wifi nyomásmérő nullázás képernyőn border-méret hiba javítása.",
                    "Láncolt kampányok (ügyféltájékoztató üzenetek) bevezetése.",
                    "Munkalap küldési lehetőség külső ügyviteli rendszerbe.",
                    "Mérésből történő kilépéskori hiba javítása.",
                    "Fényképkészítés-hiba javítása."
                } },
                new Release { Version = 149, ReleaseDate = "2025. augusztus 25." , Features = new List<String> {
                    "Távirányító beállításokban a képek megjelenítési hibája javítva.",
                    "Emissziómérés: hibatároló törlési hiba javítva.",
                    "Fotóellenőrzés hiba javítva.",
                    "OBFCM kiolvasásban a Daewoo alvázszám frame elcsúszása javítva.",
                    "Nyeregterhelés adatellenőrzés hozzáadva O4 kategória 22 tonna felett.",
                    "Kampány (üzenet) modul dátumellenőrzési hibája javítva.",
                    "Rögzítőfék-lefékezettség határérték hozzáadva.",
                    "Lassulásmérés határértékek hozzáadva.",
                    "Gyors munkalap felvételbe EURO-6-os jármű hozzáadva.",
                    "Kritikus beállítások változását ellenőrző eljárás módosítása.",
                    "Tanúsítvány nyomtatáson mértékegység rövidítések javítva.",
                    "OBFCM tanúsítvány nyomtatás hozzáadva.",
                    "A frissítés modul méretkorlát hibája javítva.",
                    "VelteRa 3 szerver: soron kívüli KÖKIR lekérdezési lehetőség hozzáadva.",
                    "VelteRa 3 szerver: menü hotkey-ek hozzáadva.",
                    "VelteRa 3 szerver ablak indítás utáni elrejtés hibája javítva.",
                    "VelteRa 3 szerver: UDP forgalom naplózás hiba javítva.",
                    "Frissítési naplóhoz verzióváltás dátuma hozzáadva.",
                    "Az AutoSense gázelemző naplózási hibája javítva.",
                    "A Capelec 4350 naplózása bővítve.",
                    "Texa GasBox 2 driver elkészítve.",
                    "WiFi nyomásmérők nullázása kiegészítve."
                } },
                new Release { Version = 148, ReleaseDate = "2025. március 27." , Features = new List<String> {
                    "Lassulásmérésben diagram hiba és mérés mentési hiba javítva.",
                    "Lassulásmérésben ha nincs lassulás határérték, akkor kiértékelés lsz szerint.",
                    "Audithoz további nyomtatható megfelelőségi nyilatkozatok elkészítve.",
                    "OBFCM kiolvasásban alap és plug-in hibrid mérés külön választva.",
                    "OBFCM kiolvasásban üzenetek kijelzése lista formátumra átírva.",
                    "OBFCM kiolvasásban a Capelec 4250/4350 protokollkeresési hiba javítva.",
                    "Nyomtatás funkció újraírva böngészőablakosról saját megjelenítősre.",
                    "MongoDB indítás és leállítás hibák javítva.",
                    "Saját json szerializáló elkészítve.",
                    "Naplózás kiemelve külön szerelvénybe.",
                    "Nem használt funkciók eltávolítva, projekt átstruktúrálva."
                } },
                new Release { Version = 147, ReleaseDate = "2025. február 5." , Features = new List<String> {
                    "Új lassulásmérés funkció nyomtatással, KÖKIR adatbeküldéssel.",
                    "Capelec 9500 típusú lassulásmérő illesztése.",
                    "Automatikusan készülő fotó elkészültét ellenőrző funkció.",
                    "Átállás frissebb verziójú (4.8) keretrendszerre.",
                    "OBFCM modulban CAP4200 protokoll keresés hiba javítva.",
                    "Minden adatosztály korszerűsítésen esett át a teljesítmény javítása érdekében.",
                    "A naplóablakban a többsoros exception blokkok felcsukhatók lettek.",
                    "Új adatbázis-motor került beépítésre (MongoDB).",
                    "Minden beállítás-változás naplózásra kerül.",
                    "Kritikus beállítások változtatásakor hitelesítést kér a program.",
                    "Fékillesztőben szűrő tömb méret hiba javítva.",
                    "Fékdiagnosztika automatikus léptetés hibája javítva.",
                    "Napló-ablak átalakítása aszinkron rendszerűre.",
                    "Infralyt illesztőben a naplózás pótolva.",
                    "Szerverleállás hiba javítva.",
                    "Fékdiagnosztika minta-szűrés bővítve.",
                    "Tűzfalszabály-beállító hozzáadva.",
                    "LogViewer átköltöztetve temp mappába.",
                    "Osztályok további összefésülése, egyszerűsítés.",
                    "Ujjlenyomat eltérés hiba javítva.",
                    "Azonosítási eljárások bővítve."
                } },
                new Release { Version = 146, ReleaseDate = "2024. szeptember 16." , Features = new List<String> {
                    "Új üzemanyagok bevezetése és lekezelése.",
                    "Új rendszám megjelenítése.",
                    "Fékpad-nullázás: a Befejezés gombra ugrás javítva.",
                    "A felhasználói adatlapon a jelszó kötelezővé téve.",
                    "Részecskeszámláló driver kész.",
                    "A fékpad indítás utáni kivárásának állítási lehetősége admin joghoz kötve.",
                    "OBFCM: Capelec 4220 és Capelec 4200 protokollkeresési hibája javítva.",
                    "Tachográf teszt: portzárás hiba javítva.",
                    "Fékdiagnosztika: modbus parancsütemezés javítva.",
                    "Fékdiagnosztika: távirányító kézi portbeállítás véglegesítve (eddig csak debug-ban volt).",
                    "Fékdiagnosztika: motoroldal hiba javítva.",
                    "A fékmérés modbus parancsfeldolgozójának timer (időzítő) hibája javítva.",
                    "Minden kamerakezelés aszinkronná átalakítása.",
                    "A LogViewer-ben a kezdő mappa hibája javítva.",
                    "A LogViewer-ben a sérült sorok felolvasási hibája javítva.",
                    "Emissziómérés: a motor leállítása közbeni fals fordulatkiugrás miatti mérésismétlés kiküszöbölése.",
                    "A fékpad mérésvezérlő elfagyása miatti helytelen működés javítása.",
                    "Naplózás: a címkék kigyűjtésében lévő hiba javítva.",
                    "Delphi driverekben a naplózás kibővítve."
                } },
                new Release { Version = 145, ReleaseDate = "2024. március 25." , Features = new List<String> {
                    "A szoftverre vonatkozó, szoftverből letölthető nyilatkozat kiegészült az alábbi mondattal: \"A fékszoftver alkalmas az állóhelyzeti rögzítőfék-mérés vezérlésére és értékelésére.\" (Eddig is benne volt, csak a vonatkozó jogszabályra hivatkozó megfogalmazásban.)",
                    "A szoftverre vonatkozó, szoftverből letölthető nyilatkozat kiegészült \"és ezek alkategóriáit\" mondatrésszel.",
                    "Belekerült a szoftverbe a nem motorkerékpár görgős fékerőmérők L kategóriára mérésre alkalmasságáról szóló, letölthető nyilatkozat.",
                    "A Windows verzió lekérdezésének hibája javítva: a Windows 11 Windows 10-nek jelzi magát.",
                    "Beállítások ablak: belépéskor a fa-szerkezet automatikusan kibontott állapotban jelenik meg.",
                    "Beállítások ablak: a jobb oldali beállításlista egérgörgős görgetése (scroll) javítva.",
                    "Beállítások ablak: a funkciótáblázat görgethetősége (scroll) javítva.",
                    "Amennyiben lejárt kalibrálású műszer van a rendszerben, a szoftver a felugró ablak mellett egy folyamatosan a főképernyőn látható ikonnal is figyelmeztet.",
                    "A felhasználói élmény javítása érdekében a lejáró kalibrálásra figyelmeztető felugró ablak késleltetve van, illetve tiltva, ha van nyitva másik ablak.",
                    "Webkamerakép-fejlesztés: automatikus újracsatlakozás megpróbálása, ha elsőre nem jön kamerakép.",
                    "Friss .NET Framework (4.8) telepítése a háttérben, a jövőbeni frissítések előkészítése érdekében.",
                    "Részletes hibanaplózás kikapcsolása a Windows 10 vagy 11-gyel nem rendelkező gépeken.",
                    "Részletes hibanaplózás: a naplóablak címkeszűrésének gyorsítása.",
                    "A KÖKIR kommunikációs modul naplózás hibáinak kijavítása.",
                    "VelteRa 3 Szerver: a napló szekció görgetés (scroll) hibája javítva.",
                    "A hibanaplózás megtekintő segédprogramja elhelyezése került a szerverben és a kliensben is.",
                    "Capelec 4250 driver frame-feldolgozó hiba javítása.",
                    "ELM327 driver-naplózás hibájának javítása.",
                    "Fékdiagnosztika: a driverben a kommunikáció felépítésével kapcsolatos hibák javítása.",
                    "Fékdiagnosztika: a 3. generációs távirányító bekapcsolási hibájának javítása.",
                    "OBFCM: hibás alvázszámok ellenőrzése és javítása mentés előtt.",
                    "OBFCM: bővebb hibakijelzés és felhasználó-tájékoztatás.",
                    "Ixdalin emissziómérés: OBD ready-re várakozás átírva, mert minden műszerrel máshogy módosul a várakozási idő.",
                    "Gyors titkosító algoritmus készítése a hibanaplózáshoz, konverterrel.",
                    "Texa OBD driver módosítása a port lezárása és a leállítás rutinokban.",
                    "Befékezés gombra ugrás automatikusan, a munkapont után.",
                    "Töltőnyomás a légfékesfékrendszer-mérésnél: a nyomásmérő sorszámellenőrzésének javítása.",
                    "A kamerakezelés autentikációs modulja ki lett bővítve több hitelesítési móddal.",
                    "OBFCM viszonteladóknak: jogosultságkezelés elkészítése a kritikus adatokhoz.",
                    "Fékmérés: az eddig alapértelmezetten látszó Ptöltő elrejtése.",
                    "Builderben InnoSetup és delphi logok átirányítva, ms logok szétválasztva."
                } },
                new Release { Version = 144, ReleaseDate = "2023. december 11." , Features = new List<String> {
                    "A légfékes mérések elején kijelzett töltőnyomást elmentjük és tároljuk a jármű munkalapján.",
                    "Ixdalin emisszió interfész: fordulatszám-megállapításhoz az eddigi szorzó helyett hengerszámot is közvetlenül beállíthatunk.",
                    "A gyorsabb elérés érdekében a segítségkérő telefonszámokat átírtuk a távsegítséget végző mobilszámára a központi irodai szám helyett.",
                    "Több programverzió átugrásával történő frissítés esetén az VelteRa 3 induláskor minden átugrott verzó változási naplója olvasható és elfogadható.",
                    "Fékmérés javítása: a Ptöltő kijelző letakarta a PN kijelzőt amikor nem kellett a Ptöltő.",
                    "Egyedi fejlesztési kérés megvalósítása: adatexport lehetséges külső szoftverbe.",
                    "Beállítások ablakban a görgetési (scroll) hibák javítása.",
                    "Ixdalin emisszió interfészben OBD hibák javítása.",
                    "EldaTo-CAP 3030 füstöléstmérő (CAP3030Smoke) driver javítás: a gázelemző portbeállításai fordulatszámméréshez.",
                    "Teljes körű naplózó: kikapcsolás opció a EldaTo fékpad, EldaTo lengpad, Weszti füstölésmérő, Texa füstölésmérő és Texa OBD driver-ek esetében.",
                    "Teljes körű naplózó: szál naplózáskor a cimkék korrekt feliratozása.",
                    "OBFCM modul: VIN null hiba javítása.",
                    "OBFCM modul: fordítási hiba javítása.",
                    "Az Eszközök menü admin nézetének vizuális rendbetétele.",
                    "VelteRa 3 Szerver: kilépéskor a szolgáltatások leállítása hiba javítása.",
                    "LogViewer (a teljes körű naplózó kezelőablaka): close lekezelés javítása.",
                    "Új fejlesztői hardverkulcs bevezetése.",
                    "Az Újdonságok, ismertetők ablak megtekintési statisztikát kapott."
                } },
                new Release { Version = 143, ReleaseDate = "2023. október 5." , Features = new List<String> {
                    "A légfékes mérések elején kijelezzük a töltőnyomást is.",
                    "A jelszó nélküli felhasználó felvételének lehetősége megszűnt.",
                    "Az újabb Capelec füstölésmérő illesztőprogramjába, a CAP3030SmokeDll.dll-be belekerült a régi Capelec gázelemzővel (CAP32GASDll.dll) való kommunikáció képessége, hogy onnan, illetve azon keresztül hőmérsékletet és fordulatszámot tudjon átvenni a dízel emisszióméréshez.",
                    "Az OBFCM modulban a Capelec 4220-as protokollkeresésének, és a fifo lock-oknak a javítása.",
                    "A hibakereséseket megkönnyítendő, új, univerzális naplózás került a szoftverbe, mely magába foglalja a főprogram és minden driver naplózását egy kezelőfelelületen belül.",
                    "Toolbox-ból vizuális komponensek költöztetése Visual-ba.",
                    "App shutdown és session ending hibák javítása."
                } },
                new Release { Version = 142, ReleaseDate = "2023. szeptember 1." , Features = new List<String> {
                    "A szoftver verziószámának szembetűnőbb kijelzése a főképernyőn, a bejelentkezés gombszekció mellett.",
                    "Új, egységes, univerzális naplózás bevezetése a későbbi hibakeresések megkönnyítésére, de egyelőre csak néhány driver-nél.",
                    "Programdizájnnal kozisztens HKR tesztrendszer-használat kijelzés. (Ikon a verziószám mellett.)",
                    "Új, közös bejelentkezőablak a teljes EldaTo szoftverpalettának.A bejelentkezéshez szükséges felhasználóneveket és jelszavakat NEM érinti, mindenki ugyanazokkal az adatokkal tud belépni, ahogy eddig!",
                    "OBFCM adatfeldolgozó algoritmus javítása.",
                    "Az OBFCM önálló szekciót kapott az VelteRa 3 beállításaiban, így az emissziómérésre használt OBD-olvasótól független konfiguráció is megadható.",
                    "Texa OBD-olvasó driver adatfeldolgozó algoritmusának bővítése.",
                    "Pmax feltüntetése a bizonyítványon légfékes mérésnél.",
                    "Ixdalin gázelemző nullázás: a beragadásfigyelés átalakítva a problémamentesebb mérésekért.",
                    "Újdonságok, ismertetők funkció (az Eszközök menüpont melletti új, jegyzettömb ikonnal ellátott gomb): ebben a menüpontban a különböző mérési és vizsgálati folyamatokkal kapcsolatos gyakran ismételt kérdéseket válaszoljuk meg.A felhasználót kifejezetten érintő új szoftverfunkciók bővebb leírása és magyarázata szintén itt elérhető.",
                    "EldaTo OBD-olvasó driver: a megszakadt kapcsolat utáni újrakonnektálás megvalósítása.",
                    "KÖKIR kommunikáció felkészítése az új biztonsági protokollok (TLS) kezelésére.",
                    "A KÖKIR-ben újra felvett, megváltozott ügyszámú munkalapok kezelésének javítása.",
                    "Operációs rendszer és.NET Framework adatok gyűjtése az eljövendő frissítésekhez.",
                    "A mérési bizonyítvány alkalmassági szövegének bővítése: \"vizsgált jellemzők szempontjából\".",
                    "AMBII gázelemző driver (pl.: Tecnomotor műszerhez) mérés közbeni nullázás és access violation hibák javítása."
                } },
                new Release { Version = 141, ReleaseDate = "2023. június 20." , Features = new List<String> {
                    "CAP4350 OBD-olvasó kibővítése az integrált ELM327 processzor funkcióinak kihasználása érdekében.",
                    "Szoftverfrissítés és ezáltal verzióváltás nélkül, tetszőleges időpontban publikálható tájékoztató üzenetek, információk, cikkek juttathatók el a felhasználóknak az VelteRa 3 szoftveren keresztül, melyek felugró ablakban, a főképernyőn jelennek meg.",
                    "A CAP4250 driver protokollkeresésének javítása.",
                    "OBFCM kiovasás fejlesztése a nagyobb sikerességi ráta érdekében.",
                    "A tengelyterhelés-mérés adatmentés hibájának javítása.",
                    "A megfelelőségi nyilatkozat kibővítése az R kategóriával.",
                    "ELM327 driverben az eszköz eredetiség-ellenőrzése opcióssá téve.",
                    "Vízjel animáció készítése a főképernyő hátteréhez."
                } },
                new Release { Version = 140, ReleaseDate = "2023. április 27." , Features = new List<String> {
                    "OBFCM modul, mely alkalmas a 2023. május 20. után a műszaki vizsgasoroknak (is) kötelezően előírt OBFCM adatok kezelésére, amennyiben komplatibilis OBD-olvasó is rendelkezésre áll.Önállóan indítható méréstípus, ami az adott jármű rendeletben meghatározott jellemzőit olvassa ki és tárolja le.",
                    "Kartonozó ablak átalakítása helyes méretezéssel, felesleges görgetősávok eltüntetve.",
                    "A Texa gázelemző hibakezelésének javítása.",
                    "A Texa füstölésmérő hibakezelésének javítása.",
                    "CAP3300 gázelemző: extra szellőztetés leállítása a számítógép leállásakor.",
                    "Kommunikáció bővítése a CAP4250 driverben SAE J1939 protokollon.",
                    "Átalakított hosztkeresés hiba ablak: részletesebb felhasználó-tájékoztatás.",
                    "Verziószám kijelzése az órában."
                } },
                new Release { Version = 139, ReleaseDate = "2023. március 20." , Features = new List<String> {
                    "Az egyéb fékmérés kiegészült a lefékezettségi százalék kiszámításával. Ez a mérési tulajdonság opciósan bekapcsolható az egyéb fékmérés indításakor egy jelölőnégyzet segítségével.Az egyéb fékmérés ily módon maximum fékerőt, eltérést és lefékezettségi százalékot mér és eltérést minősít.",
                    "Az éppen nem mérésben lévő, nem használt, áthajtás miatt pneumatikusan kitámasztott (reteszelt) lengpadok reteszelő-vezérlésének szoftveres irányításának megvalósítása.",
                    "FT mérési mód, tehergépjármű: bejelölhető, hogy megvolt-e az 50%-os tengelyterhelés. A kiértékelést befolyásolja.",
                    "Fékpad-nullázás: egy padtípus megléte esetén automatikusan kiválasztja a szoftver azt az egyet, és nem kell külön kattintani.",
                    "CAP4250/CAP4350 OBD-olvasó használata esetén plusz figyelmeztetés a helyes személy-teher járműkategória beállítások fontosságára.",
                    "Automatikus fényképkészítés került az állógörgős fékmérési módba is.",
                    "A fékdiagnosztikai mérésben az automatikus fényképkészítés beugró ablaka kikapcsolható.",
                    "A tengely betűjelének kiírása a fékpad indításakor.",
                    "Kézifék-mérés gombok feliratainak javítása.",
                    "A jármű adatlapján lévő tengelyszám-növelő és -csökkentő gomb egymással megcserélve, jobb oldalra került a plusz.",
                    "A mérésindító gombokról a megtévesztő címkefeliratok eltávolítva, azaz a diagnosztikára is használható méréstípusokról lekerült a \"műszaki vizsgán\".",
                    "Ixdalin-EldaTo emisszió interfész: nullázás beragadásfigyelőjének finomhangolása.",
                    "Az utánfutókra és pótkocsikra optimális állógörgős egyéb fékmérés adatbeküldési hibája javítva.",
                    "Az utánfutókra és pótkocsikra optimális állógörgős egyéb fékmérés indítási feltételeinek szigorítása, inverteres és nem inverteres probléma javítva.",
                    "A Capelec 3300 gázelemző O2 szenzorfeszültség-értékének figyelése, 7 mV alatt jelez a merülésre, 6 mV alatt figyelmeztet a cserére, ugyanakkor nem tilt le.",
                    "A kalibrálási dátum figyelése átalakítva oly módon, hogy azokon a rendszereken, ahol csak OBD-olvasó van, ott az emissziómérők kalibrálási dátumát ne figyelje a szoftver, azaz figyelés és jelzés abban az esetben történik, ha az aktív funkció mellett van emissziómérő műszer driver is beállítva.",
                    "A beállításablak jobb oldali panelje most már egérgörgővel is görgethető.",
                    "A bizonyos esetekben túl magasra helyezett munkapont hiba kijavítva.",
                    "Lengéscsillapítottság-mérésben az FFT algoritmus hibajavításának a hibája javítva."
                } },
                new Release { Version = 138, ReleaseDate = "2023. március 1." , Features = new List<String> {
                    "Új állógörgős fékmérési mód utánfutók és pótkocsik méréséhez. Az egyéb fékmérés egy új változata, mellyel maximális fékerőt és eltérést lehet mérni a fékpad megforgatása nélkül.",
                    "Lengéscsillapítottság-mérésben az FFT hiba javítása.",
                    "A nem használt konfig beállítások elrejtve, illetve megjelölve.",
                    "CAP3300 gázelemző driver extra nullázás hibája javítva.",
                    "AMBII gázelemző driver bővítése naplózással.",
                    "Ixdalin-EldaTo emisszió interfészben beragadt nullázás kezelése.",
                    "Emissziómérésben figyelmeztetés a szonda eltávolítására.",
                    "CAP3300 driverben extra szellőztetés a mérés végén a felszedett víz eltávolítása érdekében.",
                    "Tengelyterhelésmérés felülírja a megjegyzés rovatot hiba javítása."
                } },
                new Release { Version = 137, ReleaseDate = "2023. február 1." , Features = new List<String> {
                    "Szoftverkövetés árváltozás tájékoztató.",
                    "A már technikaliag érdektelen, un.feszültség-frekvencia vezérlési mód eltávolítva.",
                    "Lengéscsillapítottság-mérés végén a befejezés gomb hibája javítva.",
                    "Tengelysúly-mérés utáni befékezés-beállítás hiba javítva.",
                    "Egy KÖKIR-hiba áthidalása: a hiányos szemrevételezési adatokat pótoljuk tisztán gázos autóknál is."
                } },
                new Release { Version = 136, ReleaseDate = "2023. január 1." , Features = new List<String> {
                    "Ixdalin-EldaTo emisszió interfész: OBD timeout javítva.",
                    "Ixdalin-EldaTo emisszió interfész: OBD kommunikációs újrapróbálkozások száma duplázva.",
                    "Ixdalin-EldaTo emisszió interfész naplózása kijavítva és kibővítve.",
                    "Ixdalin-EldaTo emisszió interfész: kikényszerített nullázás a BEA060R2 miatt.",
                    "Ixdalin-EldaTo emisszió interfész interakció timeout ideje konstansba felvéve.",
                    "Ixdalin EldaTo emisszió interfész: az alapértelmezett-interakció gombra időzített folyamatjelző csík elhelyezve.",
                    "Megfelelőségi nyilatkozat frissítés: aláírás mellett bélyegző is szerepeltetve.",
                    "A megfelelőségi nyilatkozaton a jármű-főkategóriák tételesen felsorolva.",
                    "A megfelelőségi nyilatkozaton jogszabály-hivatkozások átfogalmazva.",
                    "CAP 4250 OBD-olvasó: cpu overload hiba javítva, ami akkor fordulhatott elő, ha nem támogatott se az RPM, se a TMP.",
                    "CAP 3300 gázelemző driver: mindig nulláz a mérés elején, nem csak akkor ha kéri ezt a státuszban."
                } },
                new Release { Version = 135, ReleaseDate = "2022. október 1." , Features = new List<String> {
                    "A Ixdalin emisszió interfész teljes átalakítása, új, elakadásmentes interakció-kezelés.",
                    "A Ixdalin emisszió interfészbe belekerült az új BEA060R2 műszer kezelése.",
                    "CAP4250 OBD-olvasó személyautó üzemmódja protokollkeresésének a bővítése.",
                    "A fékmérés driver kommunikációjának folytonosság-ellenőrzés javítása.",
                    "A újratelepítő (kliensválasztó) ablak kapcsolatvesztési hibájának javítása.",
                    "Ixdalin emissziómérés: külső fordulatszámmérő kezelés.",
                    "A szabályozatlan katalizátoros, négyütemű emissziómérés emelt üresjárati, KÖKIR által elvárt, de jogszabályban nem szereplő adatainak beküldése.",
                    "Emelt üresjárati CH tároláshiba javítása.",
                    "A konfig BRIVOTO-ről történő visszatöltésének elkészítése.",
                    "A fékmérés teljes naplózás-tárolásának optimalizálása."
                } },
                new Release { Version = 134, ReleaseDate = "2022. június 29." , Features = new List<String> {
                    "Szabad kifutásos motorleállítás az inverteres vezérléshez.",
                    "OBD-s emisszióméréshez járműkategória adathelyesség-ellenőrzés a protokollkeresés személy-teher különbözőségei miatt.",
                    "A fék- és lengésmérés adatsor-naplózásának jelentős kibővítése, későbbi finomhangoláshoz és hibakereséshez.",
                    "A CAP4250 driverben a J1939 protokollban felcserélt paraméter byte-ok kezelése.",
                    "A telepítőben a klinesválasztó ablak görgetésének (scroll) javítása.",
                    "Az emissziómérés tájékoztató szövegének méretnövelése.",
                    "Az VelteRa 3 nem indul hálózat nélkül hiba javítva.",
                    "A Delphi képernyők méretezési (kilógási) hibái javítva.",
                    "Az VelteRa 3 Szerver naplózási módváltása a menübe került az xml fájl helyett.",
                    "Ixdalin emisszió interface-ben fordulatszám-szorzó bevezetése.",
                    "FASTOBD driver-naplózás.",
                    "Az xml kezelés közbeni exception-ök kiküszöbölése.",
                    "Design time UserControl hibák kiküszöbölése."
                } },
                new Release { Version = 133, ReleaseDate = "2022. április 11." , Features = new List<String> {
                    "Egyéb fékmérésből a pedál/nyomásfigyelés kivéve.",
                    "B2 (1-es környezetvédelmi osztályú) mérési program esetén KÖKIR adatküldés kibővítve emelt lambdával és emelt fordulatszámmal.",
                    "CH adatbevitel javítva.",
                    "Az emissziómérés kezdőképernyőjén lévő tájékoztató szöveg átméretezve a túl apró betűméret miatt.",
                    "KÖKIR hibaszöveg-feldolgozás javítva (levágás-probléma megoldva).",
                    "WiFi nyomásmérők sorszámbeállításának javítása.",
                    "A 3.0 távirányító portellenőrzése javítva.",
                    "Munkalap xsd hiba feltárva/javítva."
                } },
                new Release { Version = 132, ReleaseDate = "2022. március 1." , Features = new List<String> {
                    "6 tengelyes fékmérés megvalósítása.",
                    "A beállítás-magyarázatok (tooltip-ek) betűmérete megnövelve.",
                    "A Megfelelőségi nyilatkozat pdf formátumban is menthető.",
                    "Az emissziómérés kezdőképernyőjén lévő tájékoztató szöveg átméretezve a szöveglevágás hiba miatt.",
                    "Munkalap-szűrés a mérés dátuma szerint, kartonozó átírva.",
                    "Kétüteműeknél a CH mérés kompletten elkészítve.",
                    "Kalibráló ablak csatornaváltásakor megálló kommunikáció hiba javítva.",
                    "WiFi nyomásmérők mentése, kiválasztása legördülőből.",
                    "Dotnet driver loggolás elkészítve.",
                    "Egységes getLsze.",
                    "Randomizer globálisba.",
                    "Typo javítások."
                } },
                new Release { Version = 131, ReleaseDate = "2022. január 31." , Features = new List<String> {
                    "Az AT3 szerver kijelzi a kliensindítás fogadására való alkalmasságot.",
                    "Az AT3 szerver kijelzi a kliensfogadást.",
                    "Nyomtatható, cégre szóló megfelelőségi nyilatkozat a Közlekedéstudományi Intézet által is jóváhagyott tartalommal.",
                    "\"Kapcsolat megszakadt\" képernyő új dizájn.",
                    "Névjegy ablak új dizájn.",
                    "Telepítő ablak új dizájn.",
                    "Splash (betöltő) képernyő új dizájn.",
                    "KÖKIR hibák egyértelműsítve, felhasználó számára értelmezhetőbbé téve.",
                    "Ixdalin driverbe felhasználói figyelmeztetés, ha az interfész nem fut.",
                    "Mutatóujj (pointer) típusú kurzor a (figyelmeztető) kattintható linkek alá.",
                    "KÖKIR progress bar és hibajelzés előkészítés.",
                    "Telepítő jelszóval levédve.",
                    "Az új kliens létrehozása jelszóval levédve.",
                    "Kliensindulás hiba feltárva és javítva.",
                    "Hosztkeresés átírva (UDP, WCF, DB keresése, hiba kiírása).",
                    "WCF átírása a kÖKIR hibajelzéshez.",
                    "A kliens-újratelepítés folyamata átírva és áthelyezve a kliensbe az installerből.",
                    "KÖKIR polling time globalba."
                } },
                new Release { Version = 130, ReleaseDate = "2021. december 15." , Features = new List<String> {
                    "Összkerekes fékhatásmérés tengely-PN és P0 hiba javítása.",
                    "A Ixdalin emisszió modul hibaablak-időzítés opciója elkészítve.",
                    "Ixdalin emisszió modul: extra naplózás a műszerindításkor.",
                    "A Ixdalin emisszió modul fájlnaplózása elkészítve."
                } },
                new Release { Version = 129, ReleaseDate = "2021. október 7." , Features = new List<String> {
                    "BRIVOTO: kalibrálás hardverkulcs hiba javítva.",
                    "Ixdalin emisszió interfész reconnect hiba javítva.",
                    "Ixdalin emisszió interfész interaction hiba javítva.",
                    "CAP 3300 Gas driver O2 cella hiba esetén a nincs nullázás hiba javítva.",
                    "Az elektromos rögzítőfék mérés előtt nincs már 'NE FÉKEZZEN' felirat.",
                    "Az elektromos kézifék funkciópipájának ellenőrzés-hiánya pótolva.",
                    "Az elektromos kézifék-mérés megszakítás hibája javítva.",
                    "Elektromos környezetvédelmi osztály esetén az üzemanyag kitöltés hiba pótolva.",
                    "CAP 4250 OBD-olvasó teher protokoll keresési hiba javítva.",
                    "MctcNet1Smoke driver Kmax hiba javítva."
                } },
                new Release { Version = 128, ReleaseDate = "2021. július 22." , Features = new List<String> {
                    "Fék driver statikus nulla korrekció.",
                    "Fékpad-befékezés beállítások átalakítása, érthetőbbé tétele.",
                    "TeamViewer kill javítás ha a QS hoz létre service-t.",
                    "Fékmérés negatív fékerő kiértékelés javítás.",
                    "CAP4250 driverprotokoll-keresés átírása CAP4350 kompatibilitás miatt.",
                    "Ixdalin emisszió interface gas check kivéve, hibák kiírva.",
                    "CAP3030 driver K algoritmus átírása, javítása és dokumentálása.",
                    "Szabad tengely befékezési lehetőség bevezetése.",
                    "CAP32Smok driver hibakód kezelés átírása."
                } },
                new Release { Version = 127, ReleaseDate = "2021. május 26." , Features = new List<String> {
                    "A KÖKIR-be a kézifékeltérés-minősítés mezőben \"Minősítés nem szükséges\"-t küldünk be(amennyiben nem képezi a biztonsági fékrendszer részét).",
                    "CAP3030 füstmérő driver átírva, hogy a státuszokat és hibákat jobban kezelje le.",
                    "LCS2400 füstmérő driver átírva, hogy a státuszokat és hibákat jobban kezelje le.",
                    "MotorScan gázelemző driver átírva, hogy a státuszokat és hibákat jobban kezelje le.",
                    "Kézifék eltérés minősítés biziről levéve.",
                    "Ixdalin-EldaTo emisszió interfész műszerállapotok részletes kiírása.",
                    "A műszerek gyári számainak tárolása és kiírása a névjegyben.",
                    "Emissziómérés eredmény alkalmas/alkalmatlan táblázathiba javítva.",
                    "CAP4350 miatt új protokoll-keresés a CAP4250 driverbe.",
                    "Lassúgörgős befékezés megírva.",
                    "Moniker webcam bevillanó fekete képkockák javítva.",
                    "Emissziómérés OBD hibakijelzés javítva.",
                    "Távirányító beállítás aktív, ha nincs jogosultság hiba (egyben távirányító beállítás mentés hiba) javítva.",
                    "Fék driverben modbus befékezés javítva.",
                    "AS2001Gas driver javítva.",
                    "Organizer loggolás hiba javítva.",
                    "V/f üzemmód a fék driverbe.",
                    "V/f vezérlés csak admin-nal megy.",
                    "PVE driver loggolás mindig enabled debug esetén.",
                    "A verziótörténetbe bekerült az URL-be a horgony.",
                    "A WinMain átteszi ini-ből IP kamera URL-be, ha még nincs.",
                    "IP kamera URL adatkezelés átalakítása az új Base64-es controlra.",
                    "Új Base64-ben tároló control a BaseX által letárolhatatlan adatokhoz.",
                    "TeamViewerKill javítva.",
                    "Modbus vezérlés a dotnet driverbe (fékdiagnosztika, tachográf teszt és tengelysúly-mérés).",
                    "Kézifék-eltérés tájékoztató kibővítve.",
                    "Fékdiagnosztika fotó-control javítva."
                } },
                new Release { Version = 126, ReleaseDate = "2020. december 1." , Features = new List<String> {
                    "Új MctcNet1Rpm műszer driver.",
                    "Kezelési útmutató aktualizálva.",
                    "Capelec OBD timeout hiba javítva.",
                    "Texa füsimérő hibakódok lekezelése.",
                    "Fék-diag tiltása inverteres vezérlésnél.",
                    "Befékezés gomb inverternél is piros marad végig.",
                    "Texa OBD-ben több ECU összekevert adatainak kezelése.",
                    "KÖKIR hiba lekezelése és kiírása (ha nem fogadja a mérést).",
                    "Új lengésbe súlymérés ráállás közben.",
                    "Emissziómérés értékelőtábla hiba javítva.",
                    "Fotó készítéskor bitmap dispose hiba javítva.",
                    "Összkerék diagram PN kijelzés hiba javítva.",
                    "Új szerelvénymérés funkció (vontató és vontatmány egyben).",
                    "Emissziómérési idők állíthatóvá téve.",
                    "OPA100 Kmax törlés hiba javítva.",
                    "CAP4250 driver személy teher-mód hiba javítva.",
                    "Texa gázelemző hibakódok lekezelése.",
                    "IP-kamera username-password probléma kiküszöbölve.",
                    "Ixdalin emisszió interface-ben szelektív műszer bekapcsolás.",
                    "IPkamera mintájára HTTPkamera auth header kezelés megírva.",
                    "Texa OBD GetDTC echo hiba javítva.",
                    "Pótkocsiknál nem kéri az emisszió adatokat.",
                    "HASP driver frissre kicserélve az installerben.",
                    "Moniker mentés hiba áthidalva.",
                    "Tisztán elektromos jármű emisszió \"mérése\" adatfelküldéssel.",
                    "Texa RC3-ban SAE J1939 protokoll kezelés.",
                    "Nyomtatásban dátum konverter hiba javítva.",
                    "Ixdalin emisszió interfészben OBD timeout megemelve.",
                    "CAP32 füstölésmérő baud állítási lehetőség bevezetve.",
                    "Eltérés-minősítés kihagyása a kézifék mérésből."
                } },
                new Release { Version = 125, ReleaseDate = "2020. június 1." , Features = new List<String> {
                    "Új lengésmérés.",
                    "Ixdalin fékpad kézifék mérés hiba javítva.",
                    "Óra-perc setting jogosultság átírva distrib-re.",
                    "Moniker kezelés javítva.",
                    "ModBus frekiállítás kivétele kikapcsoláskor (leállításkor).",
                    "Loggolás bővítés.",
                    "Kalibrálás 10-es szorzó limit átírva 99-re.",
                    "Demo lengés driver.",
                    "Fotóra felirat stream hiba javítva.",
                    "OPA100 driver javítva (elveszett válasznál megáll).",
                    "Port-listázás hiba javítva."
                } },
                new Release { Version = 124, ReleaseDate = "2020. február 1." , Features = new List<String> {
                    "Teljes konfig átadása a mérésbe.",
                    "Konfig-frissítő algoritmus javítva.",
                    "Dátumbeviteli mező hiba javítva.",
                    "Cégnév átírva a konfigban (admin).",
                    "A csúszáshatár értéktartományának ellenőrzése megírva.",
                    "A fékdriver-ben előforduló baudváltás hiba javítva.",
                    "Ujjlenyomat-készítés kompletten átírva registry-függetlenre.",
                    "Funkcióvásárlás görgethetővé téve.",
                    "Másodlagos gázelemző és füstölésmérő beállíthatóvá téve.",
                    "Beállítható fékpad-motornyomaték inverteres vezérlésnél.",
                    "A rendszám hosszára való figyelmeztetés maradt 6 karakter, de csak 8 karakterig beírható.",
                    "Fékhatárgörbe-törlés funkció javítva.",
                    "Távirányító beállítások bővítve/javítva.",
                    "Fékdiagramra jelmagyarázat feltéve.",
                    "Másodlagos OBD-beállítás hibák javítva.",
                    "Az összkeres fékhatásmérés diagramján a névleges működtetőerő-hiba javítva.",
                    "Csúszáshatár paraméterezhetővé téve.",
                    "A WiFi nyomásmérő inicializálási hibája javítva.",
                    "A ModBus-os vezérléshez frekvencia-beállítási lehetőség elkészítve.",
                    "A ModBus fékpad-vezérlés bővítve a kétsebességes padokhoz.",
                    "A ModBus-hoz biztonsági relé és paraméterezhető nyomatékfelfutás megírva.",
                    "ModBus-fékpadvezérlés bővítve befékezéssel a nem mért oldalon, elektromos kéziféknél.",
                    "ModBus esetén a relészekvencia-ellenőrzés kiiktatva.",
                    "Kalibráló mértékegységek kibővítve.",
                    "Kalibrálásban 3. generációs vezérlőelektronika kommunikációs hibája javítva.",
                    "PVE driverbe több-baudos konnektálás elkészítve (diagnosztikai fékméréshez és kalibráláshoz).",
                    "A fék-driver csomagütemezési hibája javítva.",
                    "Relészekvencia-beállítások inaktívvá téve, ha nincs jogosultság.",
                    "Az induláskori szótár-kiolvasás hiba kezelve.",
                    "Állógörgős befékezés esetére befékezési lehetőség lett beillesztve az összkerekes fékmérésbe.",
                    "Ujjlenyomat- és hálózatellenőrzés-fagyás javítva.",
                    "PrintWorksheet-ben a fotómegjelenítés elkészítve.",
                    "Maradék HC-mérés alapértelmezetten kikapcsolva.",
                    "Új VezTeszt 3 az új vezérlőpanelhez ModBus támogatással elkészítve (régi panelekhez is jó)."
                } },
                new Release { Version = 123, ReleaseDate = "2019. szeptember 17." , Features = new List<String> {
                    "Téves második tengely pótlás javítva. (adatlap hiba)",
                    "BaseX szerverfutás-ellenőrzés elkészítve.",
                    "Hibás kalibráló kód esetén előforduló fagyás javítva.",
                    "Új üzenőablakos loggolási mód elkészítve.",
                    "ModBus-os vezérlés a fék-driverben elkészítve.",
                    "3. generációs távirányító portkeresési hiba javítása.",
                    "Funkcióvásárlás görgethetővé téve minden képarányú monitoron.",
                    "Elektromoskézifék-mérés leállításának algoritmusa átírva.",
                    "Munkalap-nyomtatásban fotómegjelenítés elkészítve.",
                    "Relészekvencia-beállítások inaktívvá téve, ha nincs jogosultság.",
                    "Rögzítőfék-figyelmeztetésből a kétkerekű motorkerékpárok kihagyva.",
                    "Ixdalin emisszió interfész inicializálási időablaka 1,5 percre megemelve.",
                    "Lengésmérés engedélyezve O1-re is a 750 kg-nál könnyebb lakókocsik miatt.",
                    "KÖKIR jármű-átvétel hiba javítva (pótkocsi esetén a hiányzó emisszió adatok miatt).",
                    "Elektromoskézifék-mérés opció bevezetése az összkerekes és az egyéb fékméréshez."
                } },
                new Release { Version = 122, ReleaseDate = "2019. június 3." , Features = new List<String> {
                    "Rögzítőfék-kód pótlása, ha a KÖKIR-ből nem érkezik.",
                    "Lengéscsillapítottság-eltérés algoritmus módosítása.",
                    "CAP3030 és CAP3300 ventillátorleállítás-hiba javítva.",
                    "Lengésmérés engedélyezése O2 kategórián (lakókocsik).",
                    "Nem létező gyártmány bevitelekor tapasztalt hiba javítva."
                } },
                new Release { Version = 121, ReleaseDate = "2019. április 1." , Features = new List<String> {
                    "Texa ScanTool OBD-olvasó WWH protokoll szerinti kommunikációra felkészítve.",
                    "Fékpadindítás még biztonságosabbá téve (SafeStart).",
                    "Adatlapra évjárat felvéve, és automatikusan kitöltve a forgalomba helyezés dátuma alapján.",
                    "Nyilatkozat nyomtatás jogosultsághoz kötve.",
                    "Figyelmeztetés kiírva ha nincs rögzítőfék (és nem motorkerékpár).",
                    "KÖKIR-es adatlapra mérési program beszúrva.",
                    "Mérőmodul adatátvétele átírva(elsődleges a mérési program).",
                    "Nyeregterhelés figyelembevételének feltételekhez kötése.",
                    "Részletes naplózás a mérés kiértékelő algoritmusokba, hogy láthatóak legyenek a számítások részeredményei.",
                    "KÖKIR -> VelteRa 3 munkalap pároztatási hiba javítva.",
                    "Új munkalap-nyomtatásba üzemanyag-ellenőrzés felvéve.",
                    "Texa RC3 naplózás bővítve.",
                    "Fékmérés feliratok javítva.",
                    "Win10 dátumformátum-hiba javítva.",
                    "KÖKIR munkalapra korrekt lsze felvéve.",
                    "Capelec 3030 státuszértelmező javítva.",
                    "Capelec OBD naplózás bővítve.",
                    "Másodlagos OBD-olvasó használatának lehetősége biztosítva.",
                    "Új lengpad driver javítva (DIN).",
                    "Alapjárati fordulatszám defaultok átírva.",
                    "Capelec 4250-ben SAE J1939 túlnagycsomag-hiba orvosolva.",
                    "Emissziómérésben O2 negatív túlcsordulás hiba javítva.",
                    "Ixdalin emisszió interfészben szivárgás teszt probléma orvosolva./li>",
                    "Főprogram részletes naplózás alapértelmezetten bekapcsolva.",
                    "Adatlapon motorkerékpár fékadatok átírva/javítva.",
                    "Gyorsmunkalap-felvételi ablak bezárásának hibája javítva.",
                    "A hálózati forgalom csökkentése érdekében a szerverben az UDP echo átírva.",
                    "Dízel motorhőmérséklet-mérés hiba javítva.",
                    "Elektromoskézifék-kivárás paraméterezhetővé téve.",
                    "Lengésmérésbe eltérés-kiértékelés és minősítés felvéve az új rendelet szerint.",
                    "Új verziótörténet-tájékoztató ablak elkészítve."
                } },
                new Release { Version = 120, ReleaseDate = "2018. december 11." , Features = new List<String> {
                    "Új járműadatlap: defaultok helyes feldobása, de csak ha kézi bevitel nem volt, lsze új határértékek szerint, kategóriatáblázat frissítve, gyorsítás, új dizájn.",
                    "Emissziómérés-módosítás: B1-B2 csak alap CO, B3-B4 alap CO, emelt CO, emelt lambda.",
                    "Fékmérésben nyeregterhelés figyelembevétele félpótkocsiknál.",
                    "Új adatlapon default-kezelés, jármű objektumba tengelyek, program szinten helyes binding lokalizáció (pl.tizedesvessző).",
                    "Új adatlapban jármű objektumhoz getterek az értelmező funkcióhoz.",
                    "Új adatlapban további getterek, megjelenítés és defaultok.",
                    "Új adatlapban hiányosságok pótlása, datachecker és dizájnolás, elektromos kézifék pipa.",
                    "Reléellenőrzés bővítése, emissziómérésbe readiness pipa beleírása.",
                    "Installerből régi CP210X driver kidobása és új betétele.",
                    "Rendelet-tájékoztató ablak.",
                    "OBD driverekbe extra adatfeladás.",
                    "Nyilatkozatnyomtatás ablak.",
                    "Validálás adatlap-záráskor.",
                    "Datachecker és validator javítás, B1-B2-böl emelt fázis kivétele.",
                    "B1-B2 alapjáratkiértékelés-javítás, reléellenőrzés teljes újraírása.",
                    "DataModel módosítás, adatlapon dátum beviteli control lecserélve, help gomb betéve.",
                    "Tájékoztató szövegének módosítása.",
                    "Új relészekvencia-ellenőrzés a fék-leng mérésbe és fékdiagnosztikába is."
                } },
                new Release { Version = 119, ReleaseDate = "2018. november 21." , Features = new List<String> {
                    "Ixdalin emisszió interfészben leaktest ablak és mérés közbeni leaktest kész.",
                    "Leaktest beépítése a Ixdalin interfészbe.",
                    "Gyártóemblémák bővítése.",
                    "Reinstallerben szerverkeresés ismételhető.",
                    "Tengelyterhelés mérésbe befékezés.",
                    "Fékmérés-pedálforrás form átírása az akaratlan módosulás miatt.",
                    "A tengelyterhelés-mérés a 3.0 távirányítóval is befékezhető.",
                    "Ixdalin emisszió interfészben leaktest ablak és mérés közbeni leaktest kész."
                } },
                new Release { Version = 118, ReleaseDate = "2018. október 9." , Features = new List<String> {
                    "CAP4250 ERI kezelés javítva.",
                    "AT3 szerver ablak átfazonírozva, sallangok letakarítva.",
                    "VezTeszt 2 kontrollok rendezve.",
                    "Jelszóval védve a relémódosítás.",
                    "Installerben.NET 4 ellenőrzés tökéletesítése.",
                    "Távsegítség updater szerverben és kliensben.",
                    "CAP4250 új protokollkeresés az összevont protokollok miatt.",
                    "XML boolean adat értelmezés javítva (case insensitive-vé tétele) a teljes solution-ben.",
                    "'Nincs kommunikáció' pipa kezelése javítva."
                } },
                new Release { Version = 117, ReleaseDate = "2018. szeptember 20." , Features = new List<String> {
                    "CP210X-hez új driver az installerbe.",
                    "CAP4250 driver javítás(protokollkeresési módok bevezetése: személy, teher, teher-euro6).",
                    "MCTCNet1 driverek bevezetése(gáz, füst, leginkább BrainBee).",
                    "Nyomtatás javítása(csak OBD fejléc).",
                    "CAP4250 teher mód átírása(truck és truck-EURO 6 kombinálva)."
                } },
                new Release { Version = 116, ReleaseDate = "2018. szeptember 6." , Features = new List<String> {
                    "Tachográf teszt bővítése(külön relészekveciák).",
                    "CAP4250 driver javítás(RPM lekérdezés)."
                } },
                new Release { Version = 115, ReleaseDate = "2018. augusztus 27." , Features = new List<String> {
                    "Elektromoskézifék-mérés bevezetése.",
                    "Updater bővítése (új naplózás, megszakítás gomb).",
                    "Ixdalin fékpad, Ixdalin emisszió és EldaTo WiFi interfészek javítása (HWND lekérdezés és közzététel).",
                    "CAP3030 driver javítás(extra stop)."
                } },
                new Release { Version = 114, ReleaseDate = "2018. július 24." , Features = new List<String> {
                    "Ixdalin emisszió interfész javítás(gázelemző nullázás megáll).",
                    "CAP4250 driver javítás(SAE J1939 hibakód olvasás).",
                    "Emissziómérés javítása(readiness értelmezés).",
                    "CAP4250 driver javítás(WWH esetén ha nincs adat, akkor új protokollkeresés).",
                    "Delphi driverek loggolásának bővítése(hex log).",
                    "CAP4250 driver javítás(WWH esetén több ECU olvasás)."
                } },
                new Release { Version = 113, ReleaseDate = "2018. június 19." , Features = new List<String> {
                    "Webkamera kezelés bővítése(moniker, tesztprogram).",
                    "Távsegítség frissítése(TeamViewer 13)."
                } },
                new Release { Version = 112, ReleaseDate = "2018. június 1." , Features = new List<String> {
                    "A gyors munkalapfelvétel javítása(motorhőmérséklet, fékerő-felosztások, fordulatszámok).",
                    "Adatlap javítása(csak OBD-s mérés).",
                    "Adatfelküldésben FT esetén a lefékezettségi százalékok a megjegyzés rovatba kerülnek felküldésre.",
                    "Fék-leng driver módosítása(.NET, csomagfeldolgozás).",
                    "Ini fájlkezelés javítása(egységesítés).",
                    "Működési információk kezelésének javítása.",
                    "Ixdalin fék, Ixdalin emisszió és EldaTo WiFi interfészek javítása (egykeség ellenőrzés).",
                    "Adatfelküldésben csak OBD-s mérés esetén nulla gázértékek és idők beírása.",
                    "Emissziómérés javítása (csak OBD-snél műszer bekapcsolás kikapcsolása).",
                    "FT fékmérés javítása(tengelyterhelés figyelembevétele)."
                } },
                new Release { Version = 111, ReleaseDate = "2018. május 25." , Features = new List<String> {
                    "FT fékmérés javítása.",
                    "Hosztkeresés javítása(naplózás, timeout).",
                    "Adatbevitel javítása(emisszió határértékek).",
                    "Emissziómérés javítása(alap CO mérés OBD-snél is)."
                } },
                new Release { Version = 110, ReleaseDate = "2018. május 18." , Features = new List<String> {
                    "Adatlap-javítás(lassulás).",
                    "Fékmérés bővítése(FT).",
                    "Naplózás javítása(fájlútvonalak).",
                    "LszCalc kalkulátor bevezetése."
                } },
                new Release { Version = 109, ReleaseDate = "2018. április 11." , Features = new List<String> {
                    "Nyomtatás bővítése(PrintWorksheet).",
                    "EldaTo fék-leng driver javítása(.NET, portnyitás hiba).",
                    "CAP4250 driverbe WWH protokoll kezelés javítása.",
                    "Euro-6-os csak OBD-s mérés bevezetése.",
                    "Pedálerőforrás-kezelés javítása a fékdiagnoszikai mérésben.",
                    "Forgásjel-számítás javítása a fékdiagnoszikai mérésben.",
                    "Eltérés-kijelzés javítása a fékdiagnoszikai mérésben.",
                    "Emissziómérés javítása (negatív gázértékek).",
                    "Texa gázelemző driver javítása (státuszok, naplózás)."
                } },
                new Release { Version = 108, ReleaseDate = "2017. november 17." , Features = new List<String> {
                    "AS2001 driver-javítás (leállítási metódus).",
                    "Delphi driverek naplózásának javítása.",
                    "Ixdalin emisszió interfész bevezetése (BEA350 és újabb műszerek kezelése), ehhez kapcsolódóan 3 új driver, ill. updater, builder, stb módosítása.",
                    "EldaTo WiFi nyomásmérő-kezelés javítás (szorzók).",
                    "MAHA füstölésmérő driver javítása (változó csomagméret)."
                } },
                new Release { Version = 107, ReleaseDate = "2017. augusztus 29." , Features = new List<String> {
                    "Webkamera-kezelés bővítése (snapshot).",
                    "CAP4250 driverbe WWH protokoll kezelés bevezetése.",
                    "Távirányító driver javítása (hibás csomagok kezelése)."
                } },
                new Release { Version = 106, ReleaseDate = "2017. július 19." , Features = new List<String> {
                    "EldaTo WiFi interface bevezetése (nyomásmérők), ehhez kapcsolódóan fék driver, updater, builder, nullázás, stb. módosítása.",
                    "Diagnosztikaifékmérés-fotó megjelenítésének javítása.",
                    "Statisztikagyűjtés módosított updaterrel.",
                    "Új KÖKIR-es járműkategóriák kezelése.",
                    "CAP3030 driver javítás(baud).",
                    "CAP4250 driver bevezetése.",
                    "EldaTo OBD driver javítása(portkezelés).",
                    "Fékmérés fotókészítés javítása(forgó fékpadon készül a fotó)."
                } },
                new Release { Version = 105, ReleaseDate = "2017. április 25." , Features = new List<String> {
                    "Lengés diagnosztika(nem teljes).",
                    "Diagnosztikai fékmérés fotó megjelenítésének javítása.",
                    "Ixdalin fékpad-interfészben plusz naplózás.",
                    "Adatbázis(BaseX) naplózás bevezetése.",
                    "MAHA füstmérő driver tpm/rpm hiba javítás(invalid értékek kezelése).",
                    "EldaTo OBD driver javítása(DATA ERROR és STOPPED kezelése).",
                    "Emissziómérés mértékegységek javítása."
                } },
                new Release { Version = 104, ReleaseDate = "2016. szeptember 8." , Features = new List<String> {
                    "Új műszerek kezelése: Capelec 3030 füstölésmérő, Capelec 3300 gázelemző, Texa OpaBox, Texa GasBox.",
                    "EldaTo OBD inicializáló app készítése.",
                    "A mérések száma egy munkalapon 50 db-ban korlátozva a belassulás elkerülése végett.",
                    "Munkalapok száma 100 db-ban korlátozva a belassulás elkerülése végett.",
                    "A szoftver felkészítése az új járműkategóriák feldolgozására.",
                    "Új üzemanyag szótárelem (Diesel/LPG) feldolgozása.",
                    "Új üzenetablak készítése összetettebb üzenetek megjelenítéséhez.",
                    "Tájékoztató leírások a fékmérési módokhoz indítás előtt.",
                    "Kézifékméréskor választható idő-triplázás az elektromechanikus fékek méréséhez.",
                    "EldaTo OBD eredetiség-ellenőrzés beépítése.",
                    "Fejlett kétszintű naplózás bevezetése.",
                    "Cap32 füstölésmérő driverbe loggolás.",
                    "Tecnomotor driverből fals hibaüzenetek kiszedve.",
                    "Szerveroldali fejlesztés az adatbázismentések kezeléséhez.",
                    "Irányítószám trimmelés beleírva, hogy ne okozzon kellemetlenséget a szóköz.",
                    "Fékdiagnosztikai mérésben a mentés gomb magyarra átírva és áthelyezve a mérés panelekre.",
                    "Pedálerő-forrás kezelése átírva a default pontosabb beállítása érdekében.",
                    "Cégadat-ellenőrzés átírva enyhébb szabályokkal és tájékoztató üzenettel.",
                    "Motorfékpadi méréskor a befékezés relészekvencia-ellenőrzése kikapcsolva.",
                    "ConfigSoap Timeout levéve egy percre (háromról).",
                    "Fékmérésben a \"távirányító gombismétlés a tengelyváltáskor\" hiba javítva.",
                    "Az adatbeviteli képernyők átírása a program gyorsításának érdekében.",
                    "A \"fékdiagnosztika adatbeviteli képernyőn fagyás\" hiba javítva.",
                    "EldaTo OBD protokollkeresés tökéletesítve.",
                    "Kliens ini-be \"termékkód helyett ujjlenyomat\" hiba javítva.",
                    "A megváltozott gyártmány-szótárhoz igazítva az emblémák.",
                    "A KÖKIR-be felküldött adatokban a gyorsítási idő törtszámproblémája javítva.",
                    "Az installerben új DotNet Framework verzióellenőrzés.",
                    "Véletlenszerű fagyás hiba javítva.",
                    "Texa OBD ne adjon hibakódot NAK(-) esetén átírva.",
                    "Összes driver loggolás ini-ről text-re átírva.",
                    "Updater naplózás kibővítve a műveleti időkkel.",
                    "AutoCom driverben az ini-be loggolás kikapcsolva.",
                    "Kalibrálásban default pedálerő kikapcsolva.",
                    "EldaTo OBD kommunikációs hiba lekezelése.",
                    "A Symbol modul szótárkezelési hibája javítva.",
                    "VezTeszt átírva a módosított driverhez.",
                    "Többszöri MAHA fékdriver módosítás.",
                    "Üzenet kiírása pad-túlterheléskor.",
                    "Adatlap-háttér világosabbra véve.",
                    "Teljes átállás .Net Framework 4-re."
                } },
                new Release { Version = 96, ReleaseDate = "2016. március 1." , Features = new List<String> {
                    "A dátumkezelés javítása a kalibrálásban.",
                    "A sikertelen hosztkeresést lekezelő rész javítása.",
                    "Az 5-ös és a 8-as környezetvédelmi osztály alapértelmezett mérési programjának átállítása.",
                    "A revíziókivonat-készítő ablak megjelenésének módosítása.",
                    "AGS200 driver comport-kezelési átírása Win10 kompatibilissé.",
                    "A 3.0 távirányítóhoz megszakításgomb-funkció került beépítésre.",
                    "A képarányhibák és mérésiképernyő-méretek javíása.",
                    "A fékmérés előtt pedálerőforrás választható.",
                    "A hibás comportnevek korrekciója.",
                    "Drivernaplózás módosítások.",
                    "MAHA fékdriver javítása.",
                    "KÖKIR-számláló szálkezelés-javítás.",
                    "Gyors munkalap-, és járműfelvétel funkció készítése.",
                    "Adatbáziskezelés-javítás és ezzel kapcsolatos naplózásjavítás a kliensben.",
                    "A kliensujjlenyomat-készítés javítása és a naplózásának átírása.",
                    "Javítások és változtatások a builderben és a updaterben."
                } },
                new Release { Version = 95, ReleaseDate = "2015. augusztus 11." , Features = new List<String> {
                    "Kliens-újratelepítésnél a nyugtázóablak mellett a kliens-újratelepítés ablak is bezárul az OK-ra kattintva.",
                    "Mérés indításakor Progresswheel a piros felirat helyett.",
                    "A bootolási folyamat átírása a.NET hiba kiküszöbölése érdekében.",
                    "Kartonozó átírása: jelzi, ha éppen keres, jelzi, ha nincs találat, és hosszabbított keresőmezők.",
                    "Átalakítás a 16:9-es montorokkal való kompatibilitás érdekében.",
                    "A felugró reklámablak el lett távolítva.",
                    "A diagnosztikai fékmérésbe az f1 billentyű mellett most már egy látható mentés gomb is került.",
                    "Lehetőség van rá, hogy a jármű adatlapján típusspecifikus határgörbét válasszunk ki.",
                    "A Tecnomotor füstölésmérő driver szálasítása, hogy ne legyen fagyás.",
                    "Tecnomotor füstölésmérő-driver kommunikáció-javítás.",
                    "Induláskor ellenőrzi a szerver, hogy nincs a hálózatban még egy szerver.",
                    "A telepítőbe belekerült a vezérlőelektronika Windows által történő soros egérként való felismerésének tiltása.",
                    "Új telepítésnél alapértelmezetten kitöltjük a fékpadra vonatkozó alapbeállításokat.",
                    "A hosztkeresés context null hibajelenségének javítása.",
                    "Adatbázis-sérülés esetén nem Java-t hiányoló üzenetet ad a szerver.",
                    "A fékdiagnosztika ablak \"nem megy hátra.\"",
                    "Rendszámkarakterek kijelzésének javítása.",
                    "A kalibrálásban mértékegység került a terheléshez."
                } },
                new Release { Version = 94, ReleaseDate = "2014. április 24." , Features = new List<String> {
                    "Dinamikus fékpadnullázás a fékhatásmérésben.",
                    "Bizonyítványgombok áthelyzése.",
                    "Hibajavítás a bizonyítványnyomtatás xml header-ben.",
                    "Hibajavítás a naplózófájl-hozzáférésben.",
                    "Az alapjáratmérést nem igénylő dízel környezetvédelmi osztályok esetén fellépő, az automatikus fordulatszám-méréshez kapcsolódó minősítési hiba javítása.",
                    "MAHA füstölésmérő kezelése.",
                    "Tecnomotor füstölésmérő kezelése.",
                    "Tecnomotor gázelemző kezelése."
                } },
                new Release { Version = 93, ReleaseDate = "2014. október 15." , Features = new List<String> {
                    "A munkalapkezelő modulba részletes WCF naplózás került.",
                    "A munkalap adatellenőrző moduljában a 16-os környezetvédelmi osztály bővítve, a 4-es környezetvédelmi osztály pedig javítva lett.",
                    "Bővített naplózás került a hosztban a MIF lista lekéréshez, valamint a szótár- és határgörbelista verzió összehasonlításhoz.",
                    "Az LCS2400 füstölésmérő driver új üzeneteket és javítást kapott.",
                    "Az AMBII9270 driver szálkezelése syncmethod javítást kapott.",
                    "Új driver készült a Capelec fordulatszámmérőhöz."
                } },
                new Release { Version = 92, ReleaseDate = "2014. július 18." , Features = new List<String> {
                    "Hibajavítás az emisszió-adatlapon.Az ütemszám átírásakor bizonyos esetekben tapasztalható fagyás megszűnt.",
                    "A fékmérés előtti automatikus légfékesnek jelölésből az M2 és N2 kategóriák kikerültek."
                } },
                new Release { Version = 91, ReleaseDate = "2014. június 26." , Features = new List<String> {
                    "Hibajavítás az emissziómérésben.A mért fordulatok értékadása bekerült a kigyorsításba is, ha szellőztetéskor nem kaptak értéket (mivel már nem kötelező a szellőztetés).",
                    "A 3. generációs távirányító driver-ben kézi portbeállítási lehetőség került(eddig csak automata portkeresés volt).",
                    "Hibajavítás az emisszió adatlapon.A mérésiprogram-beírás csak akkor történik, ha megváltozott (eddig mindig beírta).",
                    "Hibajavítás az ELM327 driver-ben.Fordulatszám- és hőmérsékletesemény-generálás csak akkor jön létre, ha a fordulatszám- és hőmérsékletmérés aktivált állapotban van.",
                    "Bővített naplózás került a driver-ek fordítását végző modulba.",
                    "Az ELM327 driver-be bekapcsolható, csomagszintű naplózás került.",
                    "Az ELM327 driver-be is bekerült a kézi portbeállítás-lehetőség (eddig csak automata portkeresés volt)."
                } }
            };

            // Must run before any named element such as runVer, btnCancel or stpFeatures is used.
            // Those fields are set while the XAML loads, and until then they are null, so touching
            // them first would throw a NullReferenceException.
            InitializeComponent();
            // Only the third component of the product version, the build number, is used, and it
            // is compared directly with each Release.Version. For a version with components
            // major.minor.build.revision, the build part is returned. If the version string has
            // just two components, System.Version reports Build as -1, and every entry would then
            // pass a >= comparison. A string that System.Version cannot parse throws here and the
            // window is never built.
            int currentVersion = new Version(System.Windows.Forms.Application.ProductVersion).Build;
            // Runs before the else branch replaces currentVersion, so the label always shows the
            // running build and never lastAccepted + 1. For a build of 151, NumSuffixHu gives
            // "151-es".
            runVer.Text = NumSuffixHu(currentVersion);
            // Two modes. In the accepted mode the window only informs the user: the upgrade
            // announcement and the accept controls go away, and the filter starts at the running
            // build. In the other mode the filter bound becomes lastAccepted + 1 and every release
            // after the last confirmed one is shown, so a user who skipped several updates reads
            // them all in one pass.
            if (alreadyAccepted)
            {
                // Collapsed removes the element from layout completely, so the blocks below move
                // up and take its place without leaving a gap.
                tblAnnounceUpdate.Visibility = Visibility.Collapsed;
                // Swaps the explanatory text: the accept-mode paragraph is collapsed here and the
                // alternative paragraph on the next line is made visible, so exactly one of the
                // two shows in this mode.
                tblWithAccept.Visibility = Visibility.Collapsed;
                // Its counterpart tblWithAccept stays visible in the other mode; this block is
                // shown only when no acceptance is asked for.
                tblWithoutAccept.Visibility = Visibility.Visible;
                // Hidden, unlike Collapsed, keeps the element's layout space, so the rows and
                // buttons around it stay where they would be in the accept mode.
                tblAccept.Visibility = Visibility.Hidden;
                // With the accept button hidden, btnAccept_Click cannot run in this mode, so the
                // ini entry is not rewritten when the window only shows notes.
                btnAccept.Visibility = Visibility.Hidden;
                // The cancel button is now the only button, so it is relabelled as a plain
                // acknowledgement. Its handler does not change, so closing through it still sets
                // DialogResult to false.
                btnCancel.Content = "OK";
            }
            else
            {
                // Turns the exclusive bound into the inclusive one the loop needs. For
                // lastAccepted 148 the bound is 149, so releases 151, 150 and 149 are listed and
                // 148 is not. If lastAccepted is at or above the newest Version, nothing passes
                // and the panel stays empty. A lastAccepted of 0 lists the whole history.
                currentVersion = lastAccepted + 1;
            }
            // A single pass over the newest-first list. Every release at or above the bound is
            // rendered in place, so the panel keeps the list's order with no separate sorting
            // step.
            foreach (Release release in Releases)
            {
                // Inclusive bound. In the accepted mode this keeps the running release itself, and
                // in the other mode it keeps the first release after lastAccepted, because the
                // bound was already raised by one.
                if (release.Version >= currentVersion)
                {
                    // The title goes in before its features, so each heading sits directly above
                    // its own bullet rows inside the vertical panel.
                    stpFeatures.Children.Add(MakeTitleChild(release));
                    // Features are added in the order they are written in the release entry. An
                    // empty Features list leaves the heading with no rows under it. A null list
                    // would throw when enumerated.
                    foreach (String feature in release.Features)
                        stpFeatures.Children.Add(MakeFeatureChild(feature));
                }
            }
        }

        /// <summary>
        /// Builds the heading for one release as a single wrapping TextBlock. The date phrase, the
        /// bold version number and the closing word are inlines inside it, so they flow as one
        /// sentence. The date gets its case ending from DateSuffixHu and the number gets its ending
        /// from NumSuffixHu, so this method relies on both of them. Any exception from
        /// DateSuffixHu, such as a non-numeric last word in ReleaseDate, is raised here while the
        /// constructor runs.
        /// </summary>
        private TextBlock MakeTitleChild(Release release)
        {
            // The larger top margin (20) than bottom margin (10) separates consecutive releases
            // more clearly than a heading is separated from its own first bullet row. Plain
            // strings in the Inlines initializer become Run elements through
            // InlineCollection.Add(string), so only the version number needs an explicit Run to
            // carry the bold weight.
            return new TextBlock()
            {
                 Margin = new Thickness(0, 20, 0, 10),
                 TextWrapping = TextWrapping.Wrap,
                 FontSize = 24,
                 Inlines = {
                     "A " + DateSuffixHu(release.ReleaseDate) + " megjelent ",
                     new Run (NumSuffixHu(release.Version))
                     {
                         FontWeight = FontWeights.Bold
                     },
                     " verzió:"
                 }
            };
        }

        /// <summary>
        /// Builds one bullet row. The DockPanel puts the bullet TextBlock on its left, the default
        /// dock side, and, because LastChildFill is true, gives all the remaining width to the
        /// feature text. The wrapped lines therefore stay indented past the bullet instead of
        /// running under it. The text is shown as given, with no trimming or escaping.
        /// </summary>
        private DockPanel MakeFeatureChild(String text)
        {
            // Each call creates a new panel. A WPF element can have only one visual parent, so
            // these rows cannot be shared between releases or reused.
            return new DockPanel()
            {
                LastChildFill = true,
                Children = {
                    new TextBlock()
                    {
                        // The spaces around the bullet character set the gap between bullet and
                        // text, because the bullet block sizes itself to its content and has no
                        // margin.
                        Text = " ▪  "
                    },
                    new TextBlock()
                    {
                        Text = text,
                        TextWrapping = TextWrapping.Wrap
                    }
                }
            };
        }

        /// <summary>
        /// Records the running build, not the newest Version in the list, as the last accepted one.
        /// If that stored value is later passed back as lastAccepted, the next window starts at the
        /// following build. Setting DialogResult closes a window opened with ShowDialog and makes
        /// ShowDialog return true.
        /// </summary>
        void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Writes under section "beallitasok" and key "LastAcceptedVersion" through
            // App.IniFile. The number is read again from the product version here rather than
            // reused from the constructor, so the stored build and the build shown in runVer come
            // from the same source. The write happens before DialogResult is set, so the value is
            // already stored when the caller receives true.
            App.IniFile.WriteValue("beallitasok", "LastAcceptedVersion", new Version(System.Windows.Forms.Application.ProductVersion).Build.ToString());
            // WPF throws InvalidOperationException when DialogResult is set on a window that was
            // not opened with ShowDialog, so this handler expects modal use.
            this.DialogResult = true;
        }

        /// <summary>
        /// Closes the dialog without touching the ini file. In the already-accepted mode this
        /// button is labelled "OK" but still sets false, so a caller cannot tell that mode's
        /// acknowledgement from a cancel by the result alone.
        /// </summary>
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false closes the modal window just as true does; only the
            // returned value differs.
            this.DialogResult = false;
        }

        /// <summary>
        /// Handles RequestNavigate from hyperlinks in the window's markup. A WPF Window does not
        /// navigate by itself, so the link target is passed to the operating system instead.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the URI text straight to Process.Start, which starts it with whatever program
            // the system associates with it. If nothing can handle it, Process.Start throws and
            // this handler does not catch the exception.
            Process.Start(e.Uri.ToString());
            // Marking the routed event handled stops it from travelling further up the element
            // tree once the link has been opened.
            e.Handled = true;
        }

        /// <summary>
        /// Adds the Hungarian "-án"/"-én" ending to a date string for the heading sentence. It
        /// trims leading and trailing periods from the whole string, splits it on whitespace, takes
        /// the last word, strips its periods and parses it as the day number. Days in the inline
        /// table get "á", all others get "é", and "n" follows in both cases. For a value ending in
        /// "14." the result is the string without its final period plus "-én"; one ending in "20."
        /// gets "-án". A null argument throws NullReferenceException, and an empty string or a
        /// non-numeric last word makes int.Parse throw.
        /// </summary>
        private String DateSuffixHu(String date)
        {
            // Only the final word decides the vowel, so the text before it, the month name
            // included, is copied through unchanged apart from the outer periods. The day lookup
            // is a linear Contains over a twelve-element array built on every call, which is cheap
            // at the number of releases listed here.
            return date.Trim('.') + "-" + ((new int[] { 2, 3, 6, 8, 13, 16, 18, 20, 23, 26, 28, 30 }.Contains(int.Parse(date.Split().Last().Trim('.')))) ? "á" : "é") + "n";
        }

        /// <summary>
        /// Picks the Hungarian ending written after a number, for version numbers in headings and
        /// the running-build label. The checks go from the largest round units down to the last
        /// digit, and the first match wins, so order matters: a number ending in 0 is settled by
        /// the thousands, hundreds or tens checks and never reaches the digit checks. Traced
        /// examples: 151 → "-es", 150 → "-es", 130 → "-as", 145 → "-ös", 96 → "-os", 93 → "-as",
        /// 200 → "-as", 1000 → "-es".
        /// </summary>
        private String NumSuffixHu(int num)
        {
            // Checked first because every multiple of 1000 is also a multiple of 100 and of 10;
            // with the order reversed, 2000 would take the hundreds ending. Zero also lands here,
            // giving "0-es".
            if (num % 1000 == 0)
                return num + "-es";
            // Reached only by multiples of 100 that are not multiples of 1000, such as 100 or 300;
            // they all take "-as".
            if (num % 100 == 0)
                return num + "-as";
            // Remaining round tens, such as 110 or 150. Their ending depends on the tens digit,
            // not the last digit, so they are settled here, before the last-digit checks, whose
            // rules for 3, 5, 6 and 8 would not match a zero.
            if (num % 10 == 0)
            {
                // Compares num % 100 with a table, so 120, 130, 160 and 180 take "-as" just like
                // 20, 30, 60 and 80. All other tens, for example 150, fall through to "-es".
                if (new int[] { 20, 30, 60, 80 }.Contains(num % 100))
                    return num + "-as";
                // Every other round ten, such as 10, 40, 50, 70 or 90 at any hundreds, takes
                // "-es".
                return num + "-es";
            }
            // From here on the last digit decides. A final 5 gives "-ös", so 145 becomes "145-ös".
            if (num % 10 == 5)
                return num + "-ös";
            // A final 6 gives "-os", so 96 becomes "96-os".
            if (num % 10 == 6)
                return num + "-os";
            // Final digits 3 and 8 share "-as", so 93 becomes "93-as" and 128 becomes "128-as".
            // For negative input C#'s % returns a negative remainder, which matches none of these
            // checks, so such numbers fall through to the default.
            if (new int[] { 3, 8 }.Contains(num % 10))
                return num + "-as";
            // Default for final digits 1, 2, 4, 7 and 9, for example 151 → "151-es" and 92 →
            // "92-es".
            return num + "-es";
        }

        /// <summary>
        /// Plain record for one entry in the history list. It is private to the window, so only the
        /// constructor's list literal and the helpers that build the rows ever see it.
        /// </summary>
        class Release
        {
            /// <summary>
            /// Compared with the running or last accepted build number, so it must use the same
            /// numbering as the build component of the product version. It is also the number
            /// NumSuffixHu writes into the heading.
            /// </summary>
            public int Version { get; set; }
            /// <summary>
            /// Kept as display text, not as a DateTime. Its only use in code is in DateSuffixHu,
            /// which needs the last whitespace-separated word to be a day number, with or without a
            /// trailing period.
            /// </summary>
            public String ReleaseDate { get; set; }
            /// <summary>
            /// Each string becomes one bullet row, in list order. Strings are shown as written, so
            /// characters such as quotes or markup-like fragments appear literally.
            /// </summary>
            public List<String> Features { get; set; }
        }
    }
}
