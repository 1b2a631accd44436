using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Intel.DigitalFence;

namespace Intel.DigitalFenceService
{
    /// <summary>
    /// One check of the zone engine.
    /// </summary>
    abstract class Validator
    {
        /// <summary>
        /// The result of the check; false when the check throws.
        /// </summary>
        public bool ProcessValidation()
        {
            try
            {
                return ProcessValidationImpl();
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected abstract bool ProcessValidationImpl();
    }

    /// <summary>
    /// Passes when a domain controller of the computer's domain can be reached.
    /// </summary>
    class DomainControllerValidator : Validator
    {
        protected override bool ProcessValidationImpl()
        {
            using (DomainController controller = Domain.GetComputerDomain().FindDomainController())
            {
                return controller != null;
            }
        }
    }

    /// <summary>
    /// Passes when the connection's DNS suffix is one of the listed suffixes.
    /// </summary>
    class DomainSuffixValidator : Validator
    {
        private string connectionSuffix;
        private List<string> suffixes;

        public DomainSuffixValidator(string connectionSuffix, List<string> suffixes)
        {
            this.connectionSuffix = connectionSuffix;
            this.suffixes = suffixes;
        }

        protected override bool ProcessValidationImpl()
        {
            return suffixes.Any(suffix => string.Equals(suffix, connectionSuffix, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Passes when one of the connection's DNS servers is a listed server.
    /// </summary>
    class DNSServersValidator : Validator
    {
        private IEnumerable<IPAddress> connectionServers;
        private List<string> servers;

        public DNSServersValidator(IEnumerable<IPAddress> connectionServers, List<string> servers)
        {
            this.connectionServers = connectionServers;
            this.servers = servers;
        }

        protected override bool ProcessValidationImpl()
        {
            List<IPAddress> listed = servers.Select(IPAddress.Parse).ToList();
            return connectionServers.Any(server => listed.Contains(server));
        }
    }

    /// <summary>
    /// Passes when one of the connection's IPv4 addresses lies in one of the subnets.
    /// </summary>
    class IPSubnetsValidator : Validator
    {
        private IEnumerable<IPAddress> connectionAddresses;
        private List<Subnet> subnets;

        public IPSubnetsValidator(IEnumerable<IPAddress> connectionAddresses, List<Subnet> subnets)
        {
            this.connectionAddresses = connectionAddresses;
            this.subnets = subnets;
        }

        protected override bool ProcessValidationImpl()
        {
            return connectionAddresses
                .Where(address => address.AddressFamily == AddressFamily.InterNetwork)
                .Any(address => subnets.Any(subnet => subnet.Contains(address)));
        }
    }
}
