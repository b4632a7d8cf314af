public enum EnemyForm
{
    A,
    B,
    C
}
