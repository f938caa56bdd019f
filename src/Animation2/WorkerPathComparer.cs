/*
 * Orders WorkerData candidates by the spot count of their found path: shorter paths come first,
 * and empty paths, which give no route, come after all others.
 */
using System.Collections.Generic;
using ni.game.logic;

namespace Animation2 {
internal class WorkerPathComparer : IComparer<WorkerData> {
    public static readonly WorkerPathComparer pathComparer = new WorkerPathComparer();

    /// <summary>
    /// Equal counts are checked first, so two empty paths compare equal. For example, counts 3, 0,
    /// 5 sort to 3, 5, 0.
    /// </summary>
    public int Compare(WorkerData a, WorkerData b) {
        var ac = a.Path.GetCount();
        var bc = b.Path.GetCount();
        if (ac == bc) {
            return 0;
        }
        if (ac == 0) {
            return 1;
        }
        if (bc == 0) {
            return -1;
        }
        if (ac < bc) {
            return -1;
        }
        if (ac > bc) {
            return 1;
        }
        return 0;
    }
}
}
