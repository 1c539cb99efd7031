using System;

namespace com.beltelor.LORVARELLib.Functional {
  public struct Either<A, B> {
    readonly A _leftValue;
    readonly B _rightValue;
    public readonly bool isLeft;

    public Either(A value) { _leftValue = value; _rightValue = default(B); isLeft = true; }
    public Either(B value) { _leftValue = default(A); _rightValue = value; isLeft = false; }

    public static implicit operator Either<A, B>(A a) => new Either<A, B>(a);
    public static implicit operator Either<A, B>(B b) => new Either<A, B>(b);

    public bool isRight => !isLeft;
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

    public void voidFold(Act<A> onA, Act<B> onB, Act<C> onC) {
      if (which == 0) onA(a);
      else if (which == 1) onB(b);
      else onC(c);
    }
  }
}
