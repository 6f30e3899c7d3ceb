/*
 * Holds the readings of one revolution measurement, as used for LowRev and HighRev in
 * EmissionResult. Five readings are qualified results carrying a pass or fail mark, and the rest
 * are plain doubles; an overall Qualification is derived from the qualified ones.
 */
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    public class EmissionRevolutionResult : DataModel
    {
        private double _RpmMeasureTime;
        private QualifiedDoubleResult _RPM;
        private double _Tgy;
        private double _Tx;
        private QualifiedDoubleResult _CO;
        /// <summary>
        /// CH is a QualifiedIntegerResult while its qualified neighbours hold doubles, but its mark
        /// counts in the Qualification check just the same.
        /// </summary>
        private QualifiedIntegerResult _CH;
        private double _CO2;
        private double _O2;
        private QualifiedDoubleResult _Lambda;
        private QualifiedDoubleResult _K;

        /// <summary>
        /// Computed on every read, with no backing field or setter. It returns Failed as soon as
        /// any of RPM, CO, CH, Lambda or K is marked Failed, and Passed otherwise. A null reading
        /// makes ?. yield null, which is not Failed, so a missing reading never fails the result,
        /// and with all five null the result is Passed. Example: RPM Passed, CO null and CH Failed
        /// gives Failed. The plain doubles Tgy, Tx, CO2, O2 and RpmMeasureTime play no part.
        /// </summary>
        public Qualification Qualification
        {
            get
            {
                if (RPM?.Qualification != Qualification.Failed)
                {
                    if (CO?.Qualification != Qualification.Failed)
                    {
                        if (CH?.Qualification != Qualification.Failed)
                        {
                            if (Lambda?.Qualification != Qualification.Failed)
                            {
                                if (K?.Qualification != Qualification.Failed)
                                {
                                    return Qualification.Passed;
                                }
                            }
                        }
                    }
                }
                return Qualification.Failed;
            }
        }

        public double RpmMeasureTime
        {
            get { return _RpmMeasureTime; }
            set { SetAndNotify(ref value, ref _RpmMeasureTime, "RpmMeasureTime"); }
        }

        public QualifiedDoubleResult RPM
        {
            get { return _RPM; }
            set { SetAndNotify(ref value, ref _RPM, "RPM"); }
        }

        public double Tgy
        {
            get { return _Tgy; }
            set { SetAndNotify(ref value, ref _Tgy, "Tgy"); }
        }

        public double Tx
        {
            get { return _Tx; }
            set { SetAndNotify(ref value, ref _Tx, "Tx"); }
        }

        public QualifiedDoubleResult CO
        {
            get { return _CO; }
            set { SetAndNotify(ref value, ref _CO, "CO"); }
        }

        public QualifiedIntegerResult CH
        {
            get { return _CH; }
            set { SetAndNotify(ref value, ref _CH, "CH"); }
        }

        public double CO2
        {
            get { return _CO2; }
            set { SetAndNotify(ref value, ref _CO2, "CO2"); }
        }

        public double O2
        {
            get { return _O2; }
            set { SetAndNotify(ref value, ref _O2, "O2"); }
        }

        public QualifiedDoubleResult Lambda
        {
            get { return _Lambda; }
            set { SetAndNotify(ref value, ref _Lambda, "Lambda"); }
        }

        public QualifiedDoubleResult K
        {
            get { return _K; }
            set { SetAndNotify(ref value, ref _K, "K"); }
        }
    }
}
