/*
 * Same as RNU, but its constructor calls U(7) after RNU's U(5).
 */
namespace talvoria
{
 internal sealed class RND :  RNU
 {
  public RND() : base()
  {
   U(7);
  }
 }
}
