/*
 * Tagged unions: Either holds one of two values and OneOf one of three. Each stores every slot
 * plus a marker of which one is live. Consumers branch with fold or voidFold, or read a side as an
 * Option; the throwing getters are for callers that already know the side. Either.opt, the
 * builders and EitherExts create values when type inference can't name both sides.
 */
using System;

namespace com.beltelor.LORVARELLib.Functional {
  public struct Either<A, B> {
    readonly A _leftValue;
    readonly B _rightValue;
    /// <summary>
    /// A default Either has isLeft false, so it reads as Right holding default(B).
    /// </summary>
    public readonly bool isLeft;

    public Either(A value) { _leftValue = value; _rightValue = default(B); isLeft = true; }
    public Either(B value) { _leftValue = default(A); _rightValue = value; isLeft = false; }

    public static implicit operator Either<A, B>(A a) => new Either<A, B>(a);
    public static implicit operator Either<A, B>(B b) => new Either<A, B>(b);

    /// <summary>
    /// Returns the stored left slot without checking isLeft, which is default(A) on a Right.
    /// </summary>
    public A __unsafeGetLeft => _leftValue;
    public Either<C, B> mapLeft<C>(Fn<A, C> f) => isLeft ? new Either<C, B>(f(_leftValue)) : new Either<C, B>(_rightValue);
    public Either<C, D> map<C, D>(Fn<A, C> fl, Fn<B, D> fr) =>
      isLeft ? new Either<C, D>(fl(_leftValue)) : new Either<C, D>(fr(_rightValue));
    /// <summary>
    /// A Left passes through without calling f, so chained flatMaps stop at the first Left.
    /// </summary>
    public Either<A, C> flatMapRight<C>(Fn<B, Either<A, C>> f) => isLeft ? new Either<A, C>(_leftValue) : f(_rightValue);
    public Either<A, C> flatMap<C>(Fn<B, Either<A, C>> f) => flatMapRight(f);
    public B rightOrThrow => isLeft ? throw new InvalidOperationException($"{this} is not Right") : _rightValue;
    public A leftOrThrow => isLeft ? _leftValue : throw new InvalidOperationException($"{this} is not Left");
    public Option<A> leftValue => isLeft ? _leftValue.some() : Option<A>.None;
    public Option<B> rightValue => isLeft ? Option<B>.None : _rightValue.some();

    public C fold<C>(Fn<A, C> onLeft, Fn<B, C> onRight) => isLeft ? onLeft(_leftValue) : onRight(_rightValue);

    public void voidFold(Act<A> onLeft, Act<B> onRight) {
      if (isLeft) onLeft(_leftValue); else onRight(_rightValue);
    }

    public override string ToString() => isLeft ? $"Left({_leftValue})" : $"Right({_rightValue})";
  }

  public struct OneOf<A, B, C> {
    /// <summary>
    /// 0, 1 and 2 mark A, B and C; a default OneOf has 0 and so reads as A holding default(A).
    /// </summary>
    readonly byte which;
    readonly A a;
    readonly B b;
    readonly C c;

    public OneOf(A a) { which = 0; this.a = a; b = default(B); c = default(C); }
    public OneOf(B b) { which = 1; a = default(A); this.b = b; c = default(C); }
    public OneOf(C c) { which = 2; a = default(A); b = default(B); this.c = c; }

    public static implicit operator OneOf<A, B, C>(A a) => new OneOf<A, B, C>(a);
    public static implicit operator OneOf<A, B, C>(B b) => new OneOf<A, B, C>(b);
    public static implicit operator OneOf<A, B, C>(C c) => new OneOf<A, B, C>(c);

    public bool isA => which == 0;
    public bool isB => which == 1;
    public bool isC => which == 2;
    public Option<C> cValue => isC ? c.some() : Option<C>.None;

    /// <summary>
    /// Any marker other than 0 or 1 falls through to onC.
    /// </summary>
    public R fold<R>(Fn<A, R> onA, Fn<B, R> onB, Fn<C, R> onC) => isA ? onA(a) : isB ? onB(b) : onC(c);
    public override string ToString() => fold(x => $"OneOf.A({x})", x => $"OneOf.B({x})", x => $"OneOf.C({x})");

    public void voidFold(Act<A> onA, Act<B> onB, Act<C> onC) {
      if (which == 0) onA(a);
      else if (which == 1) onB(b);
      else onC(c);
    }
  }

  public static class Either {
    // Left when the condition holds, else Right.
    public static Either<A, B> opt<A, B>(bool condition, A left, Fn<B> right) =>
      condition ? new Either<A, B>(left) : new Either<A, B>(right());
  }

  // `a.left().r<B>()` and `b.right().l<A>()` build an Either when one side's type is given later.
  public struct LeftBuilder<A> {
    readonly A a;
    public LeftBuilder(A a) { this.a = a; }
    /// <summary>
    /// B is named at the call: 5.left().r&lt;string&gt;() gives an Either&lt;int, string&gt;
    /// holding Left 5.
    /// </summary>
    public Either<A, B> r<B>() => new Either<A, B>(a);
  }

  public struct RightBuilder<B> {
    readonly B b;
    public RightBuilder(B b) { this.b = b; }
    public Either<A, B> l<A>() => new Either<A, B>(b);
  }

  public static class EitherExts {
    public static LeftBuilder<A> left<A>(this A a) => new LeftBuilder<A>(a);
    public static RightBuilder<B> right<B>(this B b) => new RightBuilder<B>(b);
    /// <summary>
    /// A Left outer value stays Left; a Right outer value is replaced by the inner Either itself.
    /// </summary>
    public static Either<A, C> flatten<A, C>(this Either<A, Either<A, C>> e) => e.flatMapRight(inner => inner);
  }
}
