// Stand-in for EldaTo.License.CalibrationSecurity (the maker's licence library, not available): calibration codes are computed, answer codes are never accepted.
using System;
using System.Security.Cryptography;
using System.Text;

namespace EldaTo.License
{
    public class CalibrationSecurity
    {
        /// <summary>
        /// 16 hex digits computed from the calibrator's name, password and the product code.
        /// </summary>
        public string GenerateCalibrationCode(string UserName, string Password, uint ProductCode)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(UserName + "|" + Password + "|" + ProductCode));
                return BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
        }

        /// <summary>
        /// No answer code is accepted: it carries no product code and no date.
        /// </summary>
        public bool ExtractAnswerCode(string AnswerCode, out uint ProductCode, out DateTime Date)
        {
            ProductCode = 0;
            Date = DateTime.MinValue;
            return false;
        }
    }
}
