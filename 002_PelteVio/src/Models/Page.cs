/*
 * A named page; its Id keys both the page cache and each device's position map.
 */
using System;

namespace PelteVio.Models
{
    public class Page
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsEditable { get; set; }
    }
}
