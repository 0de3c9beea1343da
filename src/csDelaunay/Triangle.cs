/*
 * Groups three sites in order; Sites returns the same list that Dispose empties.
 */
using System.Collections.Generic;

namespace csDelaunay {

	public class Triangle {
		private List<Site> sites;

		public Triangle(Site a, Site b, Site c) {
			sites = new List<Site>();
			sites.Add(a);
			sites.Add(b);
			sites.Add(c);
		}


		public List<Site> Sites {
			get { return sites; }
		}


		public void Dispose() {
			sites.Clear();
		}

	}

}
