/*
 * Runs a shock-absorber diagnostic. Prepare queues one Lenges phase per axle and enables the
 * suspension driver. There is no data screen, so saving follows the run directly. SaveAndQuit
 * writes a MERES record with each measured axle's deviation and the left and right static load and
 * damping, and attaches a photo if the examination has none yet.
 */
using System;
using System.Xml;
using EldaTo.Hardware.Drivers;
using VelteRa.Common;

namespace VelteRa3.Exams
{
    public class LengDiagMeresVezerlo : FekLengMeresVezerlo
    {
        public LengDiagMeresVezerlo  (XmlDocument munkalap, XmlDocument konfig, XmlDocument szotar)
            : base(munkalap, konfig, szotar)
        { }

        protected override void Prepare()
        {
            base.Prepare();
            // No camera preview is used for this measurement.
            CamPreviewWinControl = null;
            foreach (Tengely tengely in jarmu.tengelyek.Values)
            {
                // Each phase works on its axle's lengescsillapito object, and SaveAndQuit later
                // reads its megmerve flag and results from there.
                AddMeresiFazis(new Lenges(lengDrv, rfDrv, jarmu, tengely.lengescsillapito));
            }
            lengDrv.Enable();
        }

        protected override bool ShowDataScreen()
        {
            // Returning true skips the data screen and reports it as accepted.
            return true;
        }

        protected override void SaveAndQuit()
        {
            bool adatRogzitendo = false;

            foreach (Tengely tengely in jarmu.tengelyek.Values)
            {
                if (tengely.lengescsillapito.megmerve)
                    adatRogzitendo = true;
            }

            if (adatRogzitendo)
            {
                XmlElement eMeres = XmlUtil.AddElement(munkalap.DocumentElement, "VIZSGALATOK/VIZSGALAT[last()]/MERESEK/DIAGNOSZTIKA/LENGESCSILLAPITO/MERES");
                // Any format other than DateAndTime gives a date-only KELT.
                if (biziIdoFormatum == PhotoDateFormat.DateAndTime)
                {
                    XmlUtil.AddAttribute(eMeres, "KELT", DateTime.Now.ToString(@"yyyy-MM-ddTHH:mm:ss"));
                }
                else
                {
                    XmlUtil.AddAttribute(eMeres, "KELT", DateTime.Now.ToString(@"yyyy-MM-dd"));
                }


        foreach (Tengely tengely in jarmu.tengelyek.Values)
                {

                    // Axles whose shock absorber was not measured get no TENGELY element.
                    if (tengely.lengescsillapito.megmerve)
                    {
                        XmlElement eTengely = XmlUtil.AddElement(eMeres, "TENGELY");
                        XmlUtil.AddAttribute(eTengely, "JELZES", tengely.jelzes.ToString());

                        XmlUtil.AddAttribute(eTengely, "ELTERES", tengely.lengescsillapito.elteres.ToString());

                        XmlElement eBal = XmlUtil.AddElement(eTengely, "BAL");
                        // The static load is FT0 divided by g and written with no decimals. For
                        // example, FT0bal = 4905 with g = 9.81 gives "500".
                        XmlUtil.AddAttribute(eBal, "STATIKUS_TERHELES", (tengely.lengescsillapito.FT0bal / g).ToString("F0"));
                        XmlUtil.AddAttribute(eBal, "CSILLAPITAS", tengely.lengescsillapito.csillapitasBal.ToString());

                        XmlElement eJobb = XmlUtil.AddElement(eTengely, "JOBB");
                        XmlUtil.AddAttribute(eJobb, "STATIKUS_TERHELES", (tengely.lengescsillapito.FT0jobb / g).ToString("F0"));
                        XmlUtil.AddAttribute(eJobb, "CSILLAPITAS", tengely.lengescsillapito.csillapitasJobb.ToString());
                    }
                }

                //Fotó hozzáadása
                if (munkalap.DocumentElement.SelectSingleNode("VIZSGALATOK/VIZSGALAT[last()]/MERESEK/DIAGNOSZTIKA/FOTOK/FOTO") == null && fotoByteArray.Length > 0)
                {
                    // This uses the same photo path as the brake diagnostic, so only the first of
                    // them to save attaches the photo.
                    XmlElement eFoto = XmlUtil.AddElement(munkalap.DocumentElement, "VIZSGALATOK/VIZSGALAT[last()]/MERESEK/DIAGNOSZTIKA/FOTOK/FOTO");
                    XmlUtil.AddAttribute(eFoto, "MERES_TIPUS", "Diagnosztika");
                    XmlUtil.AddAttribute(eFoto, "KEP", Convert.ToBase64String(fotoByteArray));
                    XmlUtil.AddAttribute(eFoto, "SZOVEG", "Lengéscsillapító-diagnosztika");

                    if (fotoIdoFormatum == PhotoDateFormat.DateAndTime)
                    {
                        XmlUtil.AddAttribute(eFoto, "KELT", DateTime.Now.ToString(@"yyyy-MM-ddTHH:mm:ss"));
                    }
                    else if (fotoIdoFormatum == PhotoDateFormat.DateOnly)
                    {
                        XmlUtil.AddAttribute(eFoto, "KELT", DateTime.Now.ToString(@"yyyy-MM-dd"));
                    }
                }
            }
            else
            {
                // If nothing was measured, the worksheet is cleared before the base class
                // finishes.
                munkalap = null;
            }     
            
            base.SaveAndQuit();
        }
    }
}
