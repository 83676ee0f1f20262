/*
 * Serializable menu entry that nests child entries of its own type, so a menu forms a tree.
 */
using System;
using System.Collections.Generic;
using One.SoldeVel.Menu;

namespace One.MesGroup.Menu
{
    [Serializable]
    public class MenuResponse
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public string Component { get; set; } = "";

        public Meta Meta { get; set; } = new Meta();

        public string Name { get; set; } = "";

        public string Icon { get; set; } = "";

        public string Redirect { get; set; } = "";

        public string Path { get; set; } = "";

        /// <summary>
        /// Starts as an empty list, so leaf entries need no null check.
        /// </summary>
        public List<MenuResponse> Children { get; set; } = new List<MenuResponse>();
    }
}
