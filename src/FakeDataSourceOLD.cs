public partial class FakeDataSourceOLD
{
}
