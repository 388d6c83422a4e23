// Stand-in for the online FIAS address service, which cannot be reached here: it searches the
// sample houses of fias_addresses.txt beside the program instead of the real register.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FiasService
{
    /// <summary>A house of the address register: its parts and its identifier (GUID).</summary>
    public class FiasAddress
    {
        public string Guid { get; set; }
        public string Index { get; set; }
        /// <summary>The code of the subject of the Russian Federation.</summary>
        public string RegionCode { get; set; }
        public string District { get; set; }
        public string City { get; set; }
        public string Settlement { get; set; }
        public string PlanStructure { get; set; }
        public string Street { get; set; }
        public string House { get; set; }
        public string Building { get; set; }

        /// <summary>The address in one line, its parts that are given separated by commas.</summary>
        public override string ToString()
        {
            return string.Join(", ", new[] { Index, RegionCode, District, City, Settlement, PlanStructure, Street, House, Building }
                .Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    /// <summary>
    /// The address register's search, as the program asks it: the houses whose address holds each
    /// word of the query. This replacement searches the file fias_addresses.txt beside it (lines
    /// "guid;index;region;district;city;settlement;planning structure;street;house;building",
    /// "#" lines are comments).
    /// </summary>
    public class FiasClient
    {
        readonly List<FiasAddress> all;

        /// <summary>The client of the file beside the assembly.</summary>
        public FiasClient() : this(Path.Combine(Path.GetDirectoryName(typeof(FiasClient).Assembly.Location), "fias_addresses.txt"))
        {
        }

        public FiasClient(string file)
        {
            all = File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split(';')).Where(p => p.Length >= 10)
                .Select(p => new FiasAddress
                {
                    Guid = p[0].Trim(), Index = p[1].Trim(), RegionCode = p[2].Trim(), District = p[3].Trim(), City = p[4].Trim(),
                    Settlement = p[5].Trim(), PlanStructure = p[6].Trim(), Street = p[7].Trim(), House = p[8].Trim(), Building = p[9].Trim()
                }).ToList();
        }

        /// <summary>The houses (at most max) with a word of the address starting with each word of the query, case aside; none for an empty query.</summary>
        public List<FiasAddress> search(string query, int max)
        {
            string[] words = split(query);
            if (words.Length == 0) return new List<FiasAddress>();
            return all.Where(a =>
            {
                string[] own = split(a.ToString());
                return words.All(w => own.Any(o => o.StartsWith(w)));
            }).Take(max).ToList();
        }

        static string[] split(string s)
        {
            return (s ?? "").ToLowerInvariant().Split(new[] { ' ', ',', '.' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
