// A costume category as the dress-room panels list it.
public interface CategoryListItemAdapter
{
	string GetCategory();
}
