/*
 * Counts down from n distinct items to decide when a repeating loop can stop, either because all n
 * have been seen or because a whole pass found nothing new. Call StartIteration at the top of each
 * pass, SeenSomethingNew per new item, then Done.
 */
namespace ElvoZo;

public struct Progress
{
    int countDown;
    int countDownAtStartOfLoopIteration;
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Progress(int n) { countDown = n; countDownAtStartOfLoopIteration = 0; }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void StartIteration() { countDownAtStartOfLoopIteration = countDown; }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void SeenSomethingNew() { countDown--; }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool Done() { return countDown == 0 || countDownAtStartOfLoopIteration == countDown; }
}
