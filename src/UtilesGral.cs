namespace UtilesGenerales
{
    public static class UtilesGral
    {
        /// <summary>
        /// The port number in the text; 0 when the text holds none, which leaves the engine's
        /// default port.
        /// </summary>
        public static int GetNumPuerto(string pPuerto)
        {
            int puerto;
            return int.TryParse((pPuerto ?? "").Trim(), out puerto) ? puerto : 0;
        }
    }
}
