/*
 * Generic Fn delegates return R from zero to three parameters and Act delegates return nothing
 * from one to three, with contravariant parameters and covariant results.
 */
using Smooth.Collections;
using com.beltelor.LORVARELLib.Functional;

namespace System {
    // Fn(ction) delegates
    public delegate R Fn<out R>();
    public delegate R Fn<in P1, out R>(P1 p1);
    public delegate R Fn<in P1, in P2, out R>(P1 p1, P2 p2);
    public delegate R Fn<in P1, in P2, in P3, out R>(P1 p1, P2 p2, P3 p3);
    // Act(ion) delegates
    public delegate void Act<in P1>(P1 p1);
    public delegate void Act<in P1, in P2>(P1 p1, P2 p2);
    public delegate void Act<in P1, in P2, in P3>(P1 p1, P2 p2, P3 p3);
}
