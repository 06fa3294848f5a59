using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The open world: cells in a grid. It follows the player's cell from the waypoints the vehicle
/// passes (OnCellChanged: object[] {cell, waypoint}) and runs a route of destinations: on each
/// cell entered the cells left to the target (OnPathUpdated), the cell before the target's
/// (OnNextTarget) and the target's (OnTargetReached), both with object[] {destination, route,
/// index, count}.
/// </summary>
public class IWManager : MonoBehaviour {
    public class IWRouteData {
        public List<IWCell> path = new List<IWCell>();
        public int pathidx;
    }

    public class IWCellData {
        public IWCell cell;
    }

    /// <summary>A neighbouring cell and the side it is entered from.</summary>
    public class IWPathData {
        public IWCellData cd;
        public int entry;
    }

    // A cell is entered from its lower x side (0), higher x side (1), lower y side (2) or higher y side (3).
    public IWCell[] Cells;

    public event SSTools.CallbackArg OnTargetReached;
    public event SSTools.CallbackArg OnNextTarget;
    public event SSTools.CallbackArg OnPathUpdated;
    public event SSTools.CallbackArg OnCellChanged;

    List<IWDestination> _route = new List<IWDestination>();
    List<IWCell> _routeCells = new List<IWCell>();
    int _target = -1;

    public static IWManager Instance { get; private set; }

    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Up to count destinations of the type, in the cells' order, each at least spacing cells from
    /// the one before (the first from the player's cell).
    /// </summary>
    public void BuildRoute(int count, IWDestinationType type, int spacing) {
        ClearRoute();
        IWCell from = IWPlayer.Instance != null ? IWPlayer.Instance.Cell : null;
        foreach (IWCell cell in Cells) {
            if (_route.Count >= count) break;
            if (!cell.EnableDestinations || (from != null && Distance(from, cell) < spacing)) continue;
            IWDestination dest = System.Array.Find(cell.Destinations, d => d.Type == type);
            if (dest == null) continue;
            _route.Add(dest);
            _routeCells.Add(cell);
            from = cell;
        }
    }

    public void SetRouteTarget(int index) {
        if (index < 0 || index >= _route.Count) return;
        _target = index;
        if (IWPlayer.Instance != null && IWPlayer.Instance.Cell != null && OnPathUpdated != null) OnPathUpdated(Path(IWPlayer.Instance.Cell));
    }

    public void ClearRoute() {
        _route.Clear();
        _routeCells.Clear();
        _target = -1;
    }

    public List<IWPathData> GetAdjacentCells(IWCell cell, TrafficWaypoint wp) {
        return new List<IWPathData> {
            Adjacent(cell.X + 1, cell.Y, 0), Adjacent(cell.X - 1, cell.Y, 1),
            Adjacent(cell.X, cell.Y + 1, 2), Adjacent(cell.X, cell.Y - 1, 3)
        };
    }

    /// <summary>The vehicle passed the waypoint: its cell becomes the player's.</summary>
    internal void PlayerPassed(TrafficWaypoint wp) {
        IWCell cell = wp.GetComponentInParent<IWCell>();
        IWPlayer player = IWPlayer.Instance;
        if (cell == null || player == null || cell == player.Cell) return;
        player.Cell = cell;
        if (OnCellChanged != null) OnCellChanged(new object[] { cell, wp });
        if (_target < 0) return;

        IWRouteData data = Path(cell);
        if (OnPathUpdated != null) OnPathUpdated(data);
        object[] payload = new object[] { _route[_target], data, _target, _route.Count };
        if (cell == _routeCells[_target]) {
            if (OnTargetReached != null) OnTargetReached(payload);
        }
        else if (data.path.Count == 2 && OnNextTarget != null) {
            OnNextTarget(payload);
        }
    }

    /// <summary>The cells from the given one to the target's, along x first, then y.</summary>
    IWRouteData Path(IWCell from) {
        IWRouteData data = new IWRouteData();
        IWCell to = _routeCells[_target];
        int x = from.X, y = from.Y;
        data.path.Add(from);
        while (x != to.X || y != to.Y) {
            if (x != to.X) x += x < to.X ? 1 : -1;
            else y += y < to.Y ? 1 : -1;
            IWCell cell = CellAt(x, y);
            if (cell != null) data.path.Add(cell);
        }
        return data;
    }

    IWPathData Adjacent(int x, int y, int entry) {
        IWPathData data = new IWPathData();
        data.cd = new IWCellData();
        data.cd.cell = CellAt(x, y);
        data.entry = entry;
        return data;
    }

    IWCell CellAt(int x, int y) {
        return System.Array.Find(Cells, c => c.X == x && c.Y == y);
    }

    static int Distance(IWCell a, IWCell b) {
        return System.Math.Abs(a.X - b.X) + System.Math.Abs(a.Y - b.Y);
    }
}
