namespace wsInit
{
}
