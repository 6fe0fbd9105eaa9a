using System;

namespace CamadaDados
{
    public class Conversores
    {
        /// <summary>
        /// This converts a minute count to "h:mm", so 135 becomes "2:15". Because it uses Int16,
        /// values above 32767 or non-numeric input return "".
        /// </summary>
        public static string Hora(string campo)
        {
            try
            {
                int min = Convert.ToInt16(campo);
                int hor = min / 60;
                int minu = min - (hor * 60);
                return hor + ":" + minu.ToString().PadLeft(2, '0');
            }
            catch { return ""; }
        }

        /// <summary>
        /// Day and month are not zero-padded, so 5 March 2024 becomes "5/3/2024".
        /// </summary>
        public static string MontaData(DateTime campo)
        { try { return campo.Day + "/" + campo.Month + "/" + campo.Year; } catch { return ""; } }

        /// <summary>
        /// Any unparseable value, including an empty string from a DBNull column, maps to 1 January
        /// 1900. The conversion follows the current culture.
        /// </summary>
        public static DateTime Data(string campo)
        {
            try { return Convert.ToDateTime(campo); }
            catch { return new DateTime(1900, 1, 1); }
        }

        /// <summary>
        /// This expects the fixed layout "dd/MM/yyyy", so "07/03/2024" gives 7 March 2024. Input
        /// that is too short or holds an invalid date also yields 1 January 1900.
        /// </summary>
        public static DateTime DataBr(string campo)
        {
            try
            {
                int dia = Convert.ToInt16(campo.Substring(0, 2));
                int mes = Convert.ToInt16(campo.Substring(3, 2));
                int ano = Convert.ToInt16(campo.Substring(6, 4));
                return new DateTime(ano, mes, dia);
            }
            catch { return new DateTime(1900, 1, 1); }
        }

        public static int Inteiro(string campo)
        {
            try { return Convert.ToInt32(campo); }
            catch { return 0; }
        }

        public static double Double(string campo)
        {
            try
            {
                return Convert.ToDouble(campo);
            }
            catch { return 0; }
        }

        /// <summary>
        /// This expects "HH:mm" and returns total minutes, so "01:30" gives 90. Malformed input
        /// returns 0.
        /// </summary>
        public static int Minuto(string campo)
        {
            try
            {
                int resp = Convert.ToInt16(campo.Substring(0, 2)) * 60;
                resp += Convert.ToInt16(campo.Substring(3, 2));
                return resp;
            }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// This splits seconds into "HH:mm:ss", so 3725 gives "01:02:05". Hours are not capped at
        /// 24.
        /// </summary>
        public static string SegundoMinuto(int segundos)
        {
            try
            {
                int minuto = segundos / 60;
                int hora = minuto / 60;
                segundos = segundos - (minuto * 60);
                minuto = minuto - (hora * 60);
                return string.Format("{0:00}:{1:00}:{2:00}", hora, minuto, segundos); 
            }
            catch (Exception) { return "00:00:00"; }
        }

        /// <summary>
        /// A 20-digit string is split 7-2-4-1-2-4, so "00012345620238260100" becomes
        /// "0001234-56.2023.8.26.0100". Surrounding blanks are trimmed first.
        /// </summary>
        public static string NrCNJ(string campo)
        {
            try
            {
                campo = campo.Trim();
                if (campo.Length == 20)
                {
                    return campo.Substring(0, 7) + "-" + campo.Substring(7, 2) + "." + campo.Substring(9, 4) + "." + campo.Substring(13, 1) + "." + campo.Substring(14, 2) + "." + campo.Substring(16, 4);
                }
                return "";
            }
            catch (Exception) { return ""; }
        }
    }
}
