/*
 * Keeps one settings source in a single object slot; ResMan and SetMan are typed views of it that
 * give null when the slot holds the other kind.
 */
namespace ObvoRia.SiteSvc
{
	using System;
	using System.Configuration;
	using System.Resources;

    public struct SAState
    {
        public object SMan { get; set; }
        public ResourceManager ResMan { get { return SMan as ResourceManager; } set { SMan = value; } }
        public ApplicationSettingsBase SetMan { get { return SMan as ApplicationSettingsBase; } set { SMan = value; } }
        public ReadKeyDelegate ReadKey;

        public Exception ReadException { get; set; }
    }
}
