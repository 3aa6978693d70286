public partial class FakeDataSource3V
{
}
