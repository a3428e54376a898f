/*
 * Answers only for the exact, case-sensitive name "Galdelin". It returns completed tasks, so
 * callers await it just like an API call.
 */
using System;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Models;

namespace Galdelin.Valroren.Pro.Core.DebugModels
{
    /// <summary>
    /// The companies the demo knows, kept in code; an unknown name gives null.
    /// </summary>
    public static class Companies
    {
        public static Task<Company> GetCompany(string company)
        {
            if (company != "Galdelin")
            {
                return Task.FromResult<Company>(null);
            }

            // The host sets VALROREN_COMPANY_URL to its local servers' URL, so the website and the
            // terms PDF link both point there while it runs.
            string website = Environment.GetEnvironmentVariable("VALROREN_COMPANY_URL") ?? "https://www.galdelin.example";
            return Task.FromResult(new Company
            {
                Name = "Galdelin",
                Phone = "+31000000000",
                Email = "info@galdelin.example",
                Website = website,
                TandCUrl = website + "/terms-and-conditions.pdf",
            });
        }
    }
}
