using System;
namespace com.beltelor.LORVARELLib.Functional {
  public struct Either<A, B> {
    readonly A leftValue;
    readonly B rightValue;
    public readonly bool isLeft;

    public Either(A value) { leftValue = value; rightValue = default(B); isLeft = true; }
    public Either(B value) { leftValue = default(A); rightValue = value; isLeft = false; }

    public C fold<C>(Fn<A, C> onLeft, Fn<B, C> onRight) => isLeft ? onLeft(leftValue) : onRight(rightValue);

    public override string ToString() => isLeft ? $"Left({leftValue})" : $"Right({rightValue})";
  }

  public struct OneOf<A, B, C> {
    readonly byte which;
    readonly A a;
    readonly B b;
    readonly C c;

    public OneOf(A a) { which = 0; this.a = a; b = default(B); c = default(C); }
    public OneOf(B b) { which = 1; a = default(A); this.b = b; c = default(C); }
    public OneOf(C c) { which = 2; a = default(A); b = default(B); this.c = c; }

    public void voidFold(Act<A> onA, Act<B> onB, Act<C> onC) {
      if (which == 0) onA(a);
      else if (which == 1) onB(b);
      else onC(c);
    }
  }
}
