namespace FrimsFormDataLib
{
}
