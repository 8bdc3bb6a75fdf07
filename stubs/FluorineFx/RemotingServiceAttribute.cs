// Stand-in for FluorineFx's [RemotingService] attribute (FluorineFx is not served): marks a class
// whose public methods the remoting gateway stand-in may invoke by name.
using System;

namespace FluorineFx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class RemotingServiceAttribute : Attribute
    {
        public RemotingServiceAttribute() { }
    }
}
