namespace QuickInstaller
{
    /// <summary>
    /// A shortcut of the installed program, stored in the cfg under "Skroty". PlikIkony is the
    /// icon file, packed into the setup program by KreatorInstalatora.
    /// </summary>
    public class Skrot
    {
        public string PlikIkony { get; set; }
    }
}
