using System;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// A service contract and the name it has as the last segment of its endpoint address.
    /// </summary>
    public class ContractInfo
    {
        public ContractInfo(Type contractType, string name)
        {
            ContractType = contractType;
            Name = name;
        }

        public Type ContractType { get; }

        public string Name { get; }
    }
}
