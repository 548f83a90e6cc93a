// Stand-in for Bnoerj.AI.Steering (SharpSteer): a proximity database over a grid of cells, with one more bin for what lies outside the grid.
using System.Collections.Generic;
using UnityEngine;

namespace Bnoerj.AI.Steering
{
	public interface ITokenForProximityDatabase<T> : System.IDisposable
	{
		void UpdateForNewPosition(Vector3 position);
		void FindNeighbors(Vector3 center, float radius, ref List<T> results);
	}

	public interface IProximityDatabase<T>
	{
		ITokenForProximityDatabase<T> AllocateToken(T parentObject);
	}

	public class LocalityQueryProximityDatabase<T> : IProximityDatabase<T>
	{
		readonly Vector3 origin, size;
		readonly int divX, divY, divZ;
		readonly Dictionary<int, List<Token>> bins = new Dictionary<int, List<Token>>();
		const int Outside = -1;

		// center and dimensions give the box; divisions is the number of cells along each axis.
		public LocalityQueryProximityDatabase(Vector3 center, Vector3 dimensions, Vector3 divisions)
		{
			origin = center - dimensions * 0.5f;
			size = dimensions;
			divX = Mathf.Max(1, (int)divisions.x);
			divY = Mathf.Max(1, (int)divisions.y);
			divZ = Mathf.Max(1, (int)divisions.z);
		}

		public ITokenForProximityDatabase<T> AllocateToken(T parentObject) { return new Token(this, parentObject); }

		bool Cell(Vector3 p, out int x, out int y, out int z)
		{
			x = Mathf.FloorToInt((p.x - origin.x) / size.x * divX);
			y = Mathf.FloorToInt((p.y - origin.y) / size.y * divY);
			z = Mathf.FloorToInt((p.z - origin.z) / size.z * divZ);
			return x >= 0 && x < divX && y >= 0 && y < divY && z >= 0 && z < divZ;
		}

		int Bin(Vector3 p) { return Cell(p, out int x, out int y, out int z) ? (x * divY + y) * divZ + z : Outside; }

		void Move(Token token, int from, int to)
		{
			if (from == to && token.placed)
				return;
			if (token.placed)
				bins[from].Remove(token);
			if (!bins.TryGetValue(to, out var list))
				bins[to] = list = new List<Token>();
			list.Add(token);
			token.placed = true;
			token.bin = to;
		}

		void Find(Vector3 center, float radius, List<T> results)
		{
			var lo = center - Vector3.one * radius;
			var hi = center + Vector3.one * radius;
			bool loIn = Cell(lo, out int x0, out int y0, out int z0);
			bool hiIn = Cell(hi, out int x1, out int y1, out int z1);
			var searched = new List<List<Token>>();
			if (!loIn || !hiIn)
				searched.Add(bins.TryGetValue(Outside, out var outside) ? outside : null);
			for (int x = Mathf.Max(x0, 0); x <= Mathf.Min(x1, divX - 1); x++)
				for (int y = Mathf.Max(y0, 0); y <= Mathf.Min(y1, divY - 1); y++)
					for (int z = Mathf.Max(z0, 0); z <= Mathf.Min(z1, divZ - 1); z++)
						searched.Add(bins.TryGetValue((x * divY + y) * divZ + z, out var list) ? list : null);
			foreach (var list in searched)
				if (list != null)
					foreach (var token in list)
						if ((token.position - center).sqrMagnitude < radius * radius)
							results.Add(token.item);
		}

		sealed class Token : ITokenForProximityDatabase<T>
		{
			readonly LocalityQueryProximityDatabase<T> db;
			internal readonly T item;
			internal Vector3 position;
			internal bool placed;
			internal int bin;

			internal Token(LocalityQueryProximityDatabase<T> db, T item)
			{
				this.db = db;
				this.item = item;
			}

			public void UpdateForNewPosition(Vector3 position)
			{
				this.position = position;
				db.Move(this, bin, db.Bin(position));
			}

			public void FindNeighbors(Vector3 center, float radius, ref List<T> results) { db.Find(center, radius, results); }

			// leaves the database: others no longer find this vehicle
			public void Dispose()
			{
				if (placed)
					db.bins[bin].Remove(this);
				placed = false;
			}
		}
	}
}
