namespace WindowsPhoneToolbox.Util
{
    /// <summary>
    /// Dominio Contenedor de Datos de Aplicaciones Xap
    /// </summary>
    [System.Serializable]
    public class WpDeployApplication
    {
        /// <summary>
        /// Package product id kept as text, in the same form shown for a loaded package.
        /// </summary>
        public string Guid { get; set; }
        public string Title { get; set; }
        public string RenameTitle { get; set; }

    }
}
